// Stand-in for Rewired (input library): Rewired.Data.UserDataStore and UserDataStore_PlayerPrefs (players' maps kept in PlayerPrefs).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired.Data
{
    public abstract class UserDataStore : MonoBehaviour
    {
        public abstract void Save();
        public abstract void Load();
        public abstract void LoadPlayerData(int playerId);
        public abstract void LoadControllerData(int playerId, ControllerType controllerType, int controllerId);
        public abstract void LoadControllerData(ControllerType controllerType, int controllerId);
        internal virtual int SavedJoystickOwner(Joystick joystick) => -1;
    }

    // Keys: "<prefix>|player=<id>|<Keyboard or joystick name>|<category>" (map text) and "<prefix>|player=<id>|joysticks" (assigned joystick names, '|' separated).
    public class UserDataStore_PlayerPrefs : UserDataStore
    {
        public string playerPrefsKeyPrefix = "RewiredSaveData";
        public bool loadDataOnStart = true;
        public bool loadJoystickAssignments = true;

        /// <summary>
        /// This stub registers itself and runs its first Load in its own Awake. In Rewired, the
        /// Input Manager drives the data store's initialization and loading.
        /// </summary>
        void Awake()
        {
            ReInput.userDataStore = this;
            if (loadDataOnStart) Load();
        }

        void OnDestroy()
        {
            if (ReInput.userDataStore == this) ReInput.userDataStore = null;
        }

        string MapKey(int playerId, ControllerMap map) =>
            $"{playerPrefsKeyPrefix}|player={playerId}|{(map.controllerType == ControllerType.Keyboard ? "Keyboard" : map.controller?.name)}|{map.categoryName}";

        string JoysticksKey(int playerId) => $"{playerPrefsKeyPrefix}|player={playerId}|joysticks";

        /// <summary>
        /// Only map text and joystick assignments are saved here, while Rewired's PlayerPrefs store
        /// also keeps joystick calibration and input behavior data.
        /// </summary>
        public override void Save()
        {
            foreach (var p in ReInput.players.AllPlayers) SavePlayerPrefsData(p);
            PlayerPrefs.Save();
        }

        void SavePlayerPrefsData(Player p)
        {
            foreach (var map in p.controllers.maps.GetAllMaps()) PlayerPrefs.SetString(MapKey(p.id, map), map.ToDataString());
            PlayerPrefs.SetString(JoysticksKey(p.id), string.Join("|", p.controllers.Joysticks.Select(j => j.name)));
        }

        public override void Load()
        {
            if (loadJoystickAssignments) LoadJoystickAssignments();
            foreach (var p in ReInput.players.AllPlayers) LoadPlayerData(p.id);
        }

        public override void LoadPlayerData(int playerId)
        {
            var p = ReInput.players.GetPlayer(playerId);
            LoadControllerData(playerId, ControllerType.Keyboard, 0);
            foreach (var j in p.controllers.Joysticks) LoadControllerData(playerId, ControllerType.Joystick, j.id);
        }

        public override void LoadControllerData(int playerId, ControllerType controllerType, int controllerId)
        {
            foreach (var map in ReInput.players.GetPlayer(playerId).controllers.maps.GetMaps(controllerType, controllerId))
            {
                string key = MapKey(playerId, map);
                if (PlayerPrefs.HasKey(key)) map.FromDataString(PlayerPrefs.GetString(key, ""));
            }
        }

        // A controller held by no player: the system player's maps for it, if any.
        public override void LoadControllerData(ControllerType controllerType, int controllerId) =>
            LoadControllerData(ReInput.players.GetSystemPlayer().id, controllerType, controllerId);

        // Moves each connected joystick to the player it was saved with (joysticks matched by name, once each).
        void LoadJoystickAssignments()
        {
            var used = new HashSet<Joystick>();
            foreach (var p in ReInput.players.Players)
                foreach (var name in SavedJoystickNames(p.id))
                {
                    var j = ReInput.controllers.Joysticks.FirstOrDefault(x => x.name == name && !used.Contains(x));
                    if (j == null) continue;
                    used.Add(j);
                    if (!p.controllers.ContainsController(j)) p.controllers.AddController(j, true);
                }
        }

        IEnumerable<string> SavedJoystickNames(int playerId) =>
            PlayerPrefs.GetString(JoysticksKey(playerId), "").Split('|').Where(s => s.Length > 0);

        internal override int SavedJoystickOwner(Joystick joystick)
        {
            if (!loadJoystickAssignments) return -1;
            foreach (var p in ReInput.players.Players)
            {
                int saved = SavedJoystickNames(p.id).Count(n => n == joystick.name);
                int held = p.controllers.Joysticks.Count(j => j.name == joystick.name);
                if (saved > held) return p.id;
            }
            return -1;
        }
    }
}
