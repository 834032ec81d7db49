// Stand-in for Rewired (input library): Player with its actions, controllers and controller maps.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        class FeedState
        {
            public float value;
            public int downFrame = int.MinValue, upFrame = int.MinValue;
        }

        readonly Dictionary<string, FeedState> feed = new Dictionary<string, FeedState>();

        internal Player(int id, string name, bool hasKeyboard)
        {
            this.id = id;
            this.name = name;
            controllers = new ControllerHelper(this) { hasKeyboard = hasKeyboard };
            if (hasKeyboard) controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
        }

        public int id { get; }
        public string name { get; set; }
        public bool isPlaying { get; set; } = true;
        public ControllerHelper controllers { get; }

        internal void Feed(string action, float value)
        {
            if (!feed.TryGetValue(action, out var f)) feed[action] = f = new FeedState();
            bool was = Pressed(f.value), now = Pressed(value);
            if (!was && now) f.downFrame = Time.frameCount;
            if (was && !now) f.upFrame = Time.frameCount;
            f.value = value;
        }

        internal static bool Pressed(float value) => Math.Abs(value) >= 0.5f;

        // Value of an action: the strongest of the host feed and every enabled element mapped to it.
        float Read(string actionName, out bool down, out bool up)
        {
            float v = 0f;
            down = up = false;
            if (feed.TryGetValue(actionName, out var f))
            {
                v = f.value;
                down = ReInput.IsEdge(f.downFrame);
                up = ReInput.IsEdge(f.upFrame);
            }
            var action = ReInput.mapping.GetAction(actionName);
            if (action != null && isPlaying)
            {
                foreach (var map in controllers.maps.ActiveMaps())
                {
                    foreach (var aem in map.AllMaps)
                    {
                        if (aem.actionId != action.id || !aem.enabled) continue;
                        float e = aem.Read(out bool d, out bool u);
                        if (Math.Abs(e) > Math.Abs(v)) v = e;
                        down |= d;
                        up |= u;
                    }
                }
            }
            bool pressed = Pressed(v);
            down &= pressed;
            up &= !pressed;
            return v;
        }

        public bool GetButton(string actionName) => Pressed(Read(actionName, out _, out _));
        public bool GetButtonDown(string actionName) { Read(actionName, out bool d, out _); return d; }
        public float GetAxis(string actionName) => Mathf.Clamp(Read(actionName, out _, out _), -1f, 1f);

        // Vibration goes to every joystick the player holds.
        public void SetVibration(int motorIndex, float motorLevel, float duration)
        {
            foreach (var j in controllers.Joysticks) j.SetVibration(motorIndex, motorLevel, duration);
        }

        public class ControllerHelper
        {
            readonly Player player;
            readonly List<Joystick> joysticks = new List<Joystick>();

            internal ControllerHelper(Player player)
            {
                this.player = player;
                maps = new MapHelper(player);
            }

            public bool hasKeyboard { get; set; }
            public MapHelper maps { get; }
            public IList<Joystick> Joysticks => joysticks;
            public int joystickCount => joysticks.Count;

            public bool ContainsController(ControllerType type, int controllerId) =>
                type == ControllerType.Keyboard ? hasKeyboard : type == ControllerType.Joystick && joysticks.Any(j => j.id == controllerId);

            public bool ContainsController(Controller controller) => controller != null && ContainsController(controller.type, controller.id);

            public void AddController(ControllerType type, int controllerId, bool removeFromOtherPlayers) =>
                AddController(ReInput.controllers.GetController(type, controllerId), removeFromOtherPlayers);

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller == null) return;
                if (controller is Keyboard)
                {
                    hasKeyboard = true;
                    return;
                }
                var joystick = (Joystick)controller;
                if (removeFromOtherPlayers)
                    foreach (var p in ReInput.players.AllPlayers)
                        if (p != player) p.controllers.RemoveController(joystick);
                if (joysticks.Contains(joystick)) return;
                joysticks.Add(joystick);
                maps.LoadDefaultMaps(ControllerType.Joystick, joystick.id);
            }

            public bool RemoveController(ControllerType type, int controllerId) =>
                RemoveController(ReInput.controllers.GetController(type, controllerId));

            public bool RemoveController(Controller controller)
            {
                if (controller is Keyboard)
                {
                    bool had = hasKeyboard;
                    hasKeyboard = false;
                    return had;
                }
                if (!(controller is Joystick joystick) || !joysticks.Remove(joystick)) return false;
                maps.RemoveMaps(ControllerType.Joystick, joystick.id);
                return true;
            }
        }

        public class MapHelper
        {
            readonly Player player;
            readonly List<ControllerMap> maps = new List<ControllerMap>();

            internal MapHelper(Player player) { this.player = player; }

            internal IEnumerable<ControllerMap> ActiveMaps() =>
                maps.Where(m => m.enabled && player.controllers.ContainsController(m.controllerType, m.controllerId)).ToList();

            public IEnumerable<ControllerMap> GetAllMaps() => maps;
            public IEnumerable<ControllerMap> GetMaps(ControllerType type, int controllerId) =>
                maps.Where(m => m.controllerType == type && m.controllerId == controllerId);

            public IEnumerable<ControllerMap> GetAllMapsInCategory(int categoryId, ControllerType type) =>
                maps.Where(m => m.categoryId == categoryId && m.controllerType == type);
            public IEnumerable<ControllerMap> GetAllMapsInCategory(string categoryName, ControllerType type) =>
                GetAllMapsInCategory(ReInput.mapping.GetMapCategoryId(categoryName), type);

            // Replaces the maps of a controller type by the Input Manager's defaults (keyboard, or each held joystick).
            public void LoadDefaultMaps(ControllerType type)
            {
                if (type == ControllerType.Keyboard) LoadDefaultMaps(type, 0);
                if (type == ControllerType.Joystick) foreach (var j in player.controllers.Joysticks) LoadDefaultMaps(type, j.id);
            }

            internal void LoadDefaultMaps(ControllerType type, int controllerId)
            {
                RemoveMaps(type, controllerId);
                for (int cat = 0; cat < ReInput.mapping.categories.Length; cat++)
                {
                    var map = DefaultMaps.Create(player.id, type, controllerId, cat);
                    if (map != null) maps.Add(map);
                }
            }

            internal void RemoveMaps(ControllerType type, int controllerId) =>
                maps.RemoveAll(m => m.controllerType == type && m.controllerId == controllerId);
        }
    }
}
