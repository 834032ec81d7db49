// Stand-in for UnityEngine (Unity input module): Input reads the state the host feeds with SetKey/SetButton.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        // A change fed between frames (at Time.frameCount == n) is "down/up this frame" during the next frame, n.
        sealed class State
        {
            public bool down;
            public int downFrame = int.MinValue, upFrame = int.MinValue;

            public void Set(bool value)
            {
                if (value == down) return;
                down = value;
                if (value) downFrame = Time.frameCount;
                else upFrame = Time.frameCount;
            }
        }

        static readonly Dictionary<KeyCode, State> s_Keys = new Dictionary<KeyCode, State>();
        static readonly Dictionary<string, State> s_Buttons = new Dictionary<string, State>();

        public static void SetKey(KeyCode key, bool down)
        {
            if (!s_Keys.TryGetValue(key, out State s)) s_Keys[key] = s = new State();
            s.Set(down);
        }

        // Host feed for virtual buttons; a button never fed is not set up (Unity throws for those).
        public static void SetButton(string buttonName, bool down)
        {
            if (!s_Buttons.TryGetValue(buttonName, out State s)) s_Buttons[buttonName] = s = new State();
            s.Set(down);
        }

        static State Key(KeyCode key) => s_Keys.TryGetValue(key, out State s) ? s : null;

        public static bool GetKey(KeyCode key) => Key(key)?.down == true;
        public static bool GetKeyDown(KeyCode key) => Key(key)?.downFrame == Time.frameCount;
        public static bool GetKeyUp(KeyCode key) => Key(key)?.upFrame == Time.frameCount;
        public static bool anyKeyDown => s_Keys.Values.Any(s => s.downFrame == Time.frameCount);

        // The pointer in screen pixels (0, 0 bottom left); the host sets it. The buttons are the keys Mouse0 + button.
        public static Vector3 mousePosition { get; set; }

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        static State Button(string buttonName) => s_Buttons.TryGetValue(buttonName, out State s) ? s
            : throw new ArgumentException("Input Button " + buttonName + " is not setup.\n To change the input settings use: Edit -> Settings -> Input");

        public static bool GetButtonDown(string buttonName) => Button(buttonName).downFrame == Time.frameCount;
    }
}
