// Stand-in for Rewired (input library): ReInput, its player/controller/mapping helpers, events and the host input feed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2, Custom = 20 }
    public enum ControllerElementType { Axis = 0, Button = 1 }
    public enum AxisRange { Full = 0, Positive = 1, Negative = 2 }
    public enum Pole { Positive = 0, Negative = 1 }
    public enum InputActionType { Axis = 0, Button = 1 }

    public class InputAction
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public InputActionType type { get; internal set; }
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public ControllerStatusChangedEventArgs(string name, int controllerId, ControllerType controllerType)
        {
            this.name = name;
            this.controllerId = controllerId;
            this.controllerType = controllerType;
        }

        public string name { get; }
        public int controllerId { get; }
        public ControllerType controllerType { get; }
    }

    public static class ReInput
    {
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        public static PlayerHelper players { get; private set; }
        public static ControllerHelper controllers { get; private set; }
        public static MappingHelper mapping { get; private set; }
        // The UserDataStore component registers itself here when it wakes (as the InputManager's data store).
        public static Data.UserDataStore userDataStore { get; internal set; }

        static ReInput() { Reset(); }

        // Host/tests: back to start state (4 players with default maps, no joysticks, no feed, no listeners).
        public static void Reset()
        {
            ControllerConnectedEvent = ControllerPreDisconnectEvent = ControllerDisconnectedEvent = null;
            userDataStore = null;
            mapping = new MappingHelper();
            controllers = new ControllerHelper();
            players = new PlayerHelper();
            InputMapper.ResetAll();
        }

        // Host feed: the named action of a player is held down / released, or set to an axis value.
        public static void SetButton(int playerId, string action, bool down) => players.GetPlayer(playerId).Feed(action, down ? 1f : 0f);

        // Host: plug in a joystick. It goes to its saved owner, else to the first player without a joystick.
        public static Joystick AddJoystick(string name)
        {
            var joystick = new Joystick(controllers.nextJoystickId++, name);
            controllers.joysticks.Add(joystick);
            int owner = userDataStore != null ? userDataStore.SavedJoystickOwner(joystick) : -1;
            var player = owner >= 0 ? players.GetPlayer(owner) : players.Players.FirstOrDefault(p => p.controllers.joystickCount == 0);
            player?.controllers.AddController(joystick, true);
            ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(name, joystick.id, ControllerType.Joystick));
            return joystick;
        }

        // Host: unplug a joystick. Its player loses it, between the pre-disconnect and disconnected events.
        public static void RemoveJoystick(Joystick joystick)
        {
            var args = new ControllerStatusChangedEventArgs(joystick.name, joystick.id, ControllerType.Joystick);
            ControllerPreDisconnectEvent?.Invoke(args);
            foreach (Player player in players.AllPlayers) player.controllers.RemoveController(joystick);
            controllers.joysticks.Remove(joystick);
            ControllerDisconnectedEvent?.Invoke(args);
        }

        // A change fed between frames (at Time.frameCount == n) is "down/up this frame" during the next frame, n.
        internal static bool IsEdge(int frame) => frame == Time.frameCount;

        public sealed class PlayerHelper
        {
            readonly List<Player> all = new List<Player>();
            readonly Player system;

            internal PlayerHelper()
            {
                // The player count is fixed at four, plus the system player, in this stub; in
                // Rewired the players are the ones defined in the Input Manager.
                for (int i = 0; i < 4; i++) all.Add(new Player(i, "Player" + i, true));
                system = new Player(SystemPlayerId, "System", false);
                all.Add(system);
            }

            public const int SystemPlayerId = 9999999;
            public IList<Player> Players => all.Take(all.Count - 1).ToList();
            public IList<Player> AllPlayers => all;
            public Player GetSystemPlayer() => system;

            public Player GetPlayer(int playerId)
            {
                if (playerId == SystemPlayerId) return system;
                if (playerId < 0 || playerId >= all.Count - 1) throw new ArgumentOutOfRangeException(nameof(playerId), "Rewired: no player with id " + playerId);
                return all[playerId];
            }
        }

        public sealed class ControllerHelper
        {
            internal readonly List<Joystick> joysticks = new List<Joystick>();
            internal int nextJoystickId;
            public Keyboard Keyboard { get; } = new Keyboard();
            public IList<Joystick> Joysticks => joysticks;

            public Joystick GetJoystick(int joystickId) => joysticks.FirstOrDefault(j => j.id == joystickId);

            /// <summary>
            /// Only the keyboard and joysticks are found here: a Mouse or Custom type gives null,
            /// while Rewired returns its mouse controller or the custom controller with that id.
            /// </summary>
            public Controller GetController(ControllerType type, int controllerId) =>
                type == ControllerType.Keyboard ? Keyboard : type == ControllerType.Joystick ? GetJoystick(controllerId) : null;

            public bool IsControllerAssigned(ControllerType type, int controllerId) =>
                players.Players.Any(p => p.controllers.ContainsController(type, controllerId));

            public ControllerPollingInfo PollControllerForFirstElementDown(ControllerType type, int controllerId) =>
                GetController(type, controllerId)?.PollForFirstElementDown() ?? default;
        }

        public sealed class MappingHelper
        {
            // The Input Manager's actions (RewiredConsts.Action ids) and map categories (index = RewiredConsts.Category id).
            readonly List<InputAction> actions = new List<InputAction>();
            /// <summary>
            /// This stub fixes the category list to these two names; Rewired builds it from the map
            /// categories defined in the Input Manager.
            /// </summary>
            internal readonly string[] categories = { "Game", "Menu" };

            internal MappingHelper()
            {
                foreach (var f in typeof(RewiredConsts.Action).GetFields())
                {
                    // Each action's type is inferred from its constant's name here: a Roll prefix
                    // makes an axis and every other action is a button. Rewired reads action types
                    // from the Input Manager's data instead.
                    var type = f.Name.StartsWith("Roll") ? InputActionType.Axis : InputActionType.Button;
                    actions.Add(new InputAction { id = (int)f.GetRawConstantValue(), name = f.Name, type = type });
                }
                actions.Sort((a, b) => a.id.CompareTo(b.id));
            }

            public InputAction GetAction(int actionId) => actions.FirstOrDefault(a => a.id == actionId);
            public InputAction GetAction(string actionName) => actions.FirstOrDefault(a => a.name == actionName);
            public int GetActionId(string actionName) => GetAction(actionName)?.id ?? -1;
            public string GetMapCategoryName(int categoryId) => categoryId >= 0 && categoryId < categories.Length ? categories[categoryId] : "";
            public int GetMapCategoryId(string name) => Array.IndexOf(categories, name);
        }
    }
}

namespace RewiredConsts
{
    // Ids of the Input Manager's actions, categories and layouts (the generated constants file).
    public static partial class Action
    {
        public const int RollLeft = 0;
        public const int RollRight = 1;
        public const int Jump = 2;
        public const int Grab = 3;
        public const int Restart = 4;
        public const int Pause = 5;
        public const int Menu_Up = 6;
        public const int Menu_Down = 7;
        public const int Menu_Left = 8;
        public const int Menu_Right = 9;
        public const int Menu_Submit = 10;
        public const int Menu_Cancel = 11;
    }

    public static partial class Category
    {
        public const int Game = 0;
    }
}
