// Stand-in for Rewired (input library): ControllerMap, ActionElementMap, ElementAssignment, the Input Manager's default maps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using A = RewiredConsts.Action;

namespace Rewired
{
    public class ActionElementMap
    {
        static int s_NextId;

        public int id { get; } = ++s_NextId;
        public ControllerMap controllerMap { get; internal set; }
        public int actionId { get; internal set; }
        public ControllerElementType elementType { get; internal set; }
        public int elementIdentifierId { get; internal set; }
        public AxisRange axisRange { get; internal set; }
        public Pole axisContribution { get; internal set; }
        public bool invert { get; internal set; }
        public bool enabled { get; set; } = true;
        public string elementIdentifierName => controllerMap == null ? "" : controllerMap.controllerType == ControllerType.Keyboard
            ? Keyboard.KeyName((KeyCode)elementIdentifierId) : elementIdentifierId >= 0 && elementIdentifierId < Joystick.ElementNames.Length
            ? Joystick.ElementNames[elementIdentifierId] : "";

        internal float Read(out bool down, out bool up)
        {
            down = up = false;
            float v = 0f;
            var c = controllerMap.controller;
            if (c == null || !c.enabled) return 0f;
            if (c is Keyboard)
            {
                var key = (KeyCode)elementIdentifierId;
                v = Input.GetKey(key) ? 1f : 0f;
                down = Input.GetKeyDown(key);
                up = Input.GetKeyUp(key);
            }
            else if (c is Joystick j) v = j.Read(elementIdentifierId, axisRange, out down, out up);
            if (axisContribution == Pole.Negative) v = -v;
            return invert ? -v : v;
        }

        // Same physical element (and overlapping axis side) as an assignment.
        internal bool SameElement(ElementAssignment a) =>
            elementIdentifierId == a.elementIdentifierId &&
            (axisRange == AxisRange.Full || a.axisRange == AxisRange.Full || axisRange == a.axisRange);

        internal void Apply(ElementAssignment a)
        {
            actionId = a.actionId;
            elementType = a.type;
            elementIdentifierId = a.elementIdentifierId;
            axisRange = a.axisRange;
            axisContribution = a.axisContribution;
            invert = a.invert;
        }
    }

    public struct ElementAssignment
    {
        public ControllerElementType type;
        public int elementMapId;
        public int elementIdentifierId;
        public AxisRange axisRange;
        public KeyCode keyboardKey;
        public int actionId;
        public Pole axisContribution;
        public bool invert;
    }

    public class ElementAssignmentConflictInfo
    {
        public int playerId { get; internal set; }
        public ControllerType controllerType { get; internal set; }
        public int controllerId { get; internal set; }
        public int controllerMapId { get; internal set; }
        public InputAction action => ReInput.mapping.GetAction(elementMap.actionId);
        public ActionElementMap elementMap { get; internal set; }
    }

    public class ControllerMap
    {
        static int s_NextId;
        readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

        public ControllerMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId)
        {
            this.controllerType = controllerType;
            this.controllerId = controllerId;
            this.categoryId = categoryId;
            this.layoutId = layoutId;
        }

        public int id { get; } = ++s_NextId;
        public int playerId { get; internal set; }
        public ControllerType controllerType { get; }
        public int controllerId { get; }
        public int categoryId { get; }
        public int layoutId { get; }
        public bool enabled { get; set; } = true;
        public Controller controller => ReInput.controllers.GetController(controllerType, controllerId);
        public string categoryName => ReInput.mapping.GetMapCategoryName(categoryId);
        public IList<ActionElementMap> AllMaps => elementMaps;

        public ActionElementMap GetElementMap(int elementMapId) => elementMaps.FirstOrDefault(m => m.id == elementMapId);

        public ActionElementMap GetFirstElementMapWithAction(int actionId, bool skipDisabledMaps = false) =>
            elementMaps.FirstOrDefault(m => m.actionId == actionId && (!skipDisabledMaps || m.enabled));
        public ActionElementMap GetFirstElementMapWithAction(string actionName, bool skipDisabledMaps = false) =>
            GetFirstElementMapWithAction(ReInput.mapping.GetActionId(actionName), skipDisabledMaps);

        public IEnumerable<ActionElementMap> ElementMapsWithElement(ElementAssignment assignment) => elementMaps.Where(m => m.SameElement(assignment));

        // Changes the element map named by assignment.elementMapId, or adds a new one when there is none.
        public bool ReplaceOrCreateElementMap(ElementAssignment assignment)
        {
            if (ReInput.mapping.GetAction(assignment.actionId) == null) return false;
            if (controllerType == ControllerType.Keyboard && assignment.keyboardKey != KeyCode.None)
                assignment.elementIdentifierId = (int)assignment.keyboardKey;
            var existing = GetElementMap(assignment.elementMapId);
            if (existing == null)
            {
                existing = new ActionElementMap { controllerMap = this };
                elementMaps.Add(existing);
            }
            existing.Apply(assignment);
            return true;
        }

        public bool CreateElementMap(int actionId, Pole axisContribution, int elementIdentifierId, ControllerElementType elementType, AxisRange axisRange, bool invert) =>
            ReplaceOrCreateElementMap(new ElementAssignment
            {
                actionId = actionId, axisContribution = axisContribution, elementIdentifierId = elementIdentifierId,
                type = elementType, axisRange = axisRange, invert = invert, elementMapId = -1
            });

        public bool DeleteElementMap(int elementMapId) => elementMaps.RemoveAll(m => m.id == elementMapId) > 0;

        // Text form kept by UserDataStore_PlayerPrefs: "Action,elementType,elementId,axisRange,axisContribution,invert;..."
        public string ToDataString() => string.Join(";", elementMaps.Select(m => string.Join(",",
            ReInput.mapping.GetAction(m.actionId)?.name, (int)m.elementType, m.elementIdentifierId, (int)m.axisRange, (int)m.axisContribution, m.invert ? 1 : 0)));

        /// <summary>
        /// Rewired saves maps as XML or JSON through ToXmlString and ToJsonString. This semicolon
        /// text from ToDataString is the stub's own format and cannot read Rewired's saved data.
        /// </summary>
        public void FromDataString(string data)
        {
            elementMaps.Clear();
            foreach (var entry in data.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var f = entry.Split(',');
                if (f.Length < 6) continue;
                var action = ReInput.mapping.GetAction(f[0]);
                if (action == null) continue;
                int I(int i) => int.Parse(f[i], CultureInfo.InvariantCulture);
                CreateElementMap(action.id, (Pole)I(4), I(2), (ControllerElementType)I(1), (AxisRange)I(3), I(5) != 0);
            }
        }
    }

    // The Input Manager's default maps: keyboard per player in "Game" (player 0 also "Menu"); joystick maps the same for all.
    internal static class DefaultMaps
    {
        const AxisRange P = AxisRange.Positive, N = AxisRange.Negative;

        // Keys for RollLeft, RollRight, Jump, Grab, Restart, Pause (action ids 0..5) per player.
        static readonly KeyCode[][] keyboardGame =
        {
            new[] { KeyCode.A, KeyCode.D, KeyCode.W, KeyCode.S, KeyCode.R, KeyCode.Escape },
            new[] { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.Backspace, KeyCode.P },
            new[] { KeyCode.J, KeyCode.L, KeyCode.I, KeyCode.K, KeyCode.U, KeyCode.O },
            new[] { KeyCode.Keypad4, KeyCode.Keypad6, KeyCode.Keypad8, KeyCode.Keypad5, KeyCode.Keypad7, KeyCode.Keypad9 },
        };

        static readonly (int, KeyCode)[] keyboardMenu =
        {
            (A.Menu_Up, KeyCode.UpArrow), (A.Menu_Up, KeyCode.W), (A.Menu_Down, KeyCode.DownArrow), (A.Menu_Down, KeyCode.S),
            (A.Menu_Left, KeyCode.LeftArrow), (A.Menu_Left, KeyCode.A), (A.Menu_Right, KeyCode.RightArrow), (A.Menu_Right, KeyCode.D),
            (A.Menu_Submit, KeyCode.Return), (A.Menu_Submit, KeyCode.Space), (A.Menu_Cancel, KeyCode.Backspace),
        };

        // (action, joystick element, axis side): left stick / triggers roll, face buttons, Back/Start, D-pad.
        static readonly (int, int, AxisRange)[] joystickGame =
        {
            (A.RollLeft, 0, N), (A.RollRight, 0, P), (A.RollLeft, 4, P), (A.RollRight, 5, P),
            (A.Jump, 6, P), (A.Grab, 7, P), (A.Restart, 12, P), (A.Pause, 13, P),
        };

        static readonly (int, int, AxisRange)[] joystickMenu =
        {
            (A.Menu_Up, 1, P), (A.Menu_Down, 1, N), (A.Menu_Left, 0, N), (A.Menu_Right, 0, P), (A.Menu_Up, 16, P),
            (A.Menu_Down, 17, P), (A.Menu_Left, 18, P), (A.Menu_Right, 19, P), (A.Menu_Submit, 6, P), (A.Menu_Cancel, 7, P),
        };

        internal static ControllerMap Create(int playerId, ControllerType type, int controllerId, int categoryId)
        {
            var map = new ControllerMap(type, controllerId, categoryId, 0) { playerId = playerId };
            bool game = categoryId == RewiredConsts.Category.Game;
            if (type == ControllerType.Keyboard && game && playerId < keyboardGame.Length)
                for (int a = 0; a < keyboardGame[playerId].Length; a++) Key(map, a, keyboardGame[playerId][a]);
            else if (type == ControllerType.Keyboard && !game && playerId == 0)
                foreach (var (action, key) in keyboardMenu) Key(map, action, key);
            else if (type == ControllerType.Joystick)
                foreach (var (action, e, range) in game ? joystickGame : joystickMenu)
                    map.CreateElementMap(action, Pole.Positive, e, e < Joystick.AxisCount ? ControllerElementType.Axis : ControllerElementType.Button, range, false);
            else return null;
            return map;
        }

        static void Key(ControllerMap map, int action, KeyCode key) =>
            map.CreateElementMap(action, Pole.Positive, (int)key, ControllerElementType.Button, AxisRange.Positive, false);
    }
}
