// Stand-in for Rewired (input library): Controller, Keyboard (reads UnityEngine.Input), Joystick (host-fed), polling info.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Rewired
{
    public struct ControllerPollingInfo
    {
        public bool success;
        public int controllerId;
        public ControllerType controllerType;
        public string controllerName;
        public ControllerElementType elementType;
        public int elementIdentifierId;
        public string elementIdentifierName;
        public Pole axisPole;
        public KeyCode keyboardKey;
    }

    public abstract class Controller
    {
        public int id { get; protected set; }
        public string name { get; protected set; }
        public abstract ControllerType type { get; }
        public bool enabled { get; set; } = true;

        public abstract int buttonCount { get; }
        public abstract bool GetButton(int index);
        public abstract bool GetButtonDown(int index);
        public abstract string GetElementIdentifierName(int elementIdentifierId);
        public abstract ControllerPollingInfo PollForFirstElementDown();

        public bool GetAnyButtonDown() => Enumerable.Range(0, buttonCount).Any(GetButtonDown);

        protected ControllerPollingInfo Polled(ControllerElementType elementType, int elementId, Pole pole) => new ControllerPollingInfo
        {
            success = true, controllerId = id, controllerType = type, controllerName = name, elementType = elementType,
            elementIdentifierId = elementId, elementIdentifierName = GetElementIdentifierName(elementId), axisPole = pole,
            keyboardKey = type == ControllerType.Keyboard ? (KeyCode)elementId : KeyCode.None
        };
    }

    // The keyboard's buttons are its keys (element identifier id = (int)KeyCode); state comes from UnityEngine.Input.
    public sealed class Keyboard : Controller
    {
        static readonly KeyCode[] keys = ((KeyCode[])Enum.GetValues(typeof(KeyCode)))
            .Where(k => k != KeyCode.None && (int)k < (int)KeyCode.Mouse0).Distinct().ToArray();

        internal Keyboard()
        {
            id = 0;
            name = "Keyboard";
        }

        public override ControllerType type => ControllerType.Keyboard;
        public override int buttonCount => keys.Length;
        public override bool GetButton(int index) => Input.GetKey(keys[index]);
        public override bool GetButtonDown(int index) => Input.GetKeyDown(keys[index]);
        public bool GetKey(KeyCode key) => Input.GetKey(key);
        public bool GetKeyDown(KeyCode key) => Input.GetKeyDown(key);
        public bool GetKeyUp(KeyCode key) => Input.GetKeyUp(key);

        public override string GetElementIdentifierName(int elementIdentifierId) => KeyName((KeyCode)elementIdentifierId);

        public static string KeyName(KeyCode key)
        {
            string s = key.ToString();
            if (s.StartsWith("Alpha")) return s.Substring(5);
            return Regex.Replace(s, "(?<=[a-z])(?=[A-Z0-9])", " ");
        }

        public override ControllerPollingInfo PollForFirstElementDown()
        {
            foreach (var k in keys)
                if (Input.GetKeyDown(k)) return Polled(ControllerElementType.Button, (int)k, Pole.Positive);
            return default;
        }
    }

    // A gamepad-shaped joystick: axes are elements 0..5, buttons 6..19. The host sets their state.
    public sealed class Joystick : Controller
    {
        /// <summary>
        /// In Rewired, a joystick's elements, their ids and their names come from that controller's
        /// hardware definition, not from one fixed gamepad list.
        /// </summary>
        public static readonly string[] ElementNames =
        {
            "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y", "Left Trigger", "Right Trigger",
            "A", "B", "X", "Y", "Left Shoulder", "Right Shoulder", "Back", "Start", "Left Stick Button", "Right Stick Button",
            "D-Pad Up", "D-Pad Down", "D-Pad Left", "D-Pad Right"
        };
        public const int AxisCount = 6;

        class Element
        {
            public float value;
            public int posDown = int.MinValue, posUp = int.MinValue, negDown = int.MinValue, negUp = int.MinValue;
        }

        readonly Element[] elements = ElementNames.Select(_ => new Element()).ToArray();
        readonly float[] motorLevel = new float[2];
        readonly float[] motorEnd = new float[2];

        internal Joystick(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public override ControllerType type => ControllerType.Joystick;
        public override int buttonCount => ElementNames.Length - AxisCount;

        // Host feed: button index 0..13 (element 6 + index), axis index 0..5 with a value in -1..1.
        public void SetButton(int buttonIndex, bool down) => Set(AxisCount + buttonIndex, down ? 1f : 0f);

        void Set(int elementId, float value)
        {
            var e = elements[elementId];
            int frame = Time.frameCount;
            if (e.value < 0.5f && value >= 0.5f) e.posDown = frame;
            if (e.value >= 0.5f && value < 0.5f) e.posUp = frame;
            if (e.value > -0.5f && value <= -0.5f) e.negDown = frame;
            if (e.value <= -0.5f && value > -0.5f) e.negUp = frame;
            e.value = value;
        }

        public override bool GetButton(int index) => elements[AxisCount + index].value >= 0.5f;
        public override bool GetButtonDown(int index) => ReInput.IsEdge(elements[AxisCount + index].posDown);
        public override string GetElementIdentifierName(int elementIdentifierId) =>
            elementIdentifierId >= 0 && elementIdentifierId < ElementNames.Length ? ElementNames[elementIdentifierId] : "";

        // Value of an element as seen through an axis range (buttons read 0 or 1).
        internal float Read(int elementId, AxisRange range, out bool down, out bool up)
        {
            down = up = false;
            if (elementId < 0 || elementId >= elements.Length) return 0f;
            var e = elements[elementId];
            bool pos = range != AxisRange.Negative, neg = range != AxisRange.Positive;
            down = pos && ReInput.IsEdge(e.posDown) || neg && ReInput.IsEdge(e.negDown);
            up = pos && ReInput.IsEdge(e.posUp) || neg && ReInput.IsEdge(e.negUp);
            return range == AxisRange.Positive ? Math.Max(0f, e.value) : range == AxisRange.Negative ? Math.Max(0f, -e.value) : e.value;
        }

        public override ControllerPollingInfo PollForFirstElementDown()
        {
            for (int i = 0; i < elements.Length; i++)
            {
                var type = i < AxisCount ? ControllerElementType.Axis : ControllerElementType.Button;
                if (ReInput.IsEdge(elements[i].posDown)) return Polled(type, i, Pole.Positive);
                if (ReInput.IsEdge(elements[i].negDown)) return Polled(type, i, Pole.Negative);
            }
            return default;
        }

        // Motor 0 = left, 1 = right; a level lasts `duration` seconds of real time (0 = until changed).
        public void SetVibration(int motorIndex, float motorLevel, float duration)
        {
            if (motorIndex < 0 || motorIndex > 1) return;
            this.motorLevel[motorIndex] = Mathf.Clamp01(motorLevel);
            motorEnd[motorIndex] = duration > 0f ? Time.realtimeSinceStartup + duration : float.PositiveInfinity;
        }

        public float GetVibration(int motorIndex) =>
            Time.realtimeSinceStartup < motorEnd[motorIndex] ? motorLevel[motorIndex] : 0f;
    }
}
