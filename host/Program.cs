// The start: plays Unity's part for the game's scripts. It builds the scenes' root objects (Scenes.cs), runs the
// frame loop of the engine stand-in, feeds input and prints the log. Commands come one a line from a script file
// or standard input (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SickDev.CommandSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // A process given a Steam id (SBM_STEAM_ID) plays with another process: both keep to the wall clock.
            Engine.RealTime = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SBM_STEAM_ID"));
            // --editor: runs as in the Unity editor (its editor-only tools); --scene NAME: starts in that scene.
            var rest = new List<string>(args);
            if (rest.Remove("--editor"))
            {
                Application.isEditor = true;
                Application.platform = RuntimePlatform.WindowsEditor;
            }
            int scene = rest.IndexOf("--scene");
            Start(scene >= 0 ? rest[scene + 1] : null);
            if (scene >= 0) rest.RemoveRange(scene, 2);
            TextReader input = rest.Count > 0 ? new StreamReader(rest[0]) : Console.In;
            string line;
            while (!Application.QuitRequested && (line = input.ReadLine()) != null)
                if (!Execute(line)) break;
            Engine.DestroyAll(); // quitting: the objects' OnDestroy runs (the network manager tells the other side)
            return 0;
        }

        /// Sets the build list and the scene builder, and loads the first scene (or the one named). In the editor the
        /// managers' prefabs are there too, for a level scene started directly, and the project's replays folder.
        public static void Start(string scene = null)
        {
            SceneManager.BuildList = Scenes.BuildList;
            SceneManager.SceneBuilder = Scenes.Build;
            Scenes.Prefabs();
            if (Application.isEditor)
            {
                Scenes.RegisterManagerPrefabs();
                Directory.CreateDirectory(Path.GetDirectoryName(Scenes.ReplayPath(0)));
            }
            if (scene == null) SceneManager.LoadScene(0);
            else SceneManager.LoadScene(scene);
            Engine.Step();
        }

        /// Runs one command line; false once the run should end.
        public static bool Execute(string line)
        {
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) return true;
            switch (w[0])
            {
                case "wait":
                    for (float t = 0; t < Float(w[1]) && !Application.QuitRequested; t += Engine.FrameTime) Engine.Step();
                    break;
                case "press": Rewired.ReInput.SetButton(int.Parse(w[1]), w[2], true); Engine.Step(); break;
                case "release": Rewired.ReInput.SetButton(int.Parse(w[1]), w[2], false); Engine.Step(); break;
                case "tap":
                    Rewired.ReInput.SetButton(int.Parse(w[1]), w[2], true);
                    Engine.Step();
                    Rewired.ReInput.SetButton(int.Parse(w[1]), w[2], false);
                    Engine.Step();
                    break;
                case "key":
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), w[1], true);
                    Input.SetKey(key, w.Length < 3 || w[2] == "down");
                    Engine.Step();
                    if (w.Length > 2) break;
                    Input.SetKey(key, false);
                    Engine.Step();
                    break;
                case "mouse":
                    Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(Float(w[1]), Float(w[2]), 0f));
                    Engine.Step();
                    break;
                case "click":
                    string buttonName = string.Join(" ", w.Skip(1));
                    var button = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == buttonName);
                    if (button == null) { Console.WriteLine("no button " + buttonName); break; }
                    button.onClick.Invoke();
                    Engine.Step();
                    break;
                case "joystick": Console.WriteLine("joystick " + Rewired.ReInput.AddJoystick(string.Join(" ", w.Skip(1))).id); Engine.Step(); break;
                case "unplug":
                    var unplugged = Joystick(w[1]);
                    if (unplugged == null) break;
                    Rewired.ReInput.RemoveJoystick(unplugged);
                    Console.WriteLine("joystick " + w[1] + " unplugged");
                    Engine.Step();
                    break;
                case "jtap":
                    var pad = Joystick(w[1]);
                    if (pad == null) break;
                    pad.SetButton(int.Parse(w[2]), true);
                    Engine.Step();
                    pad.SetButton(int.Parse(w[2]), false);
                    Engine.Step();
                    break;
                case "put":
                    string name = string.Join(" ", w.Skip(1).Take(w.Length - 4)); // names may hold spaces ("Player 1")
                    GameObject go = GameObject.Find(name);
                    if (go == null) { Console.WriteLine("no object " + name); break; }
                    go.transform.position = new Vector3(Float(w[^3]), Float(w[^2]), Float(w[^1]));
                    var rb = go.GetComponent<Rigidbody>();
                    if (rb != null) rb.position = go.transform.position;
                    break;
                case "screen": Console.Write(Screen()); break;
                case "show": Console.WriteLine(Show(string.Join(" ", w.Skip(1)))); break;
                case "quit": return false;
                default: DevConsole.singleton.RunCommand(line.Trim()); break;
            }
            return !Application.QuitRequested;
        }

        static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        static Rewired.Joystick Joystick(string id)
        {
            var pad = Rewired.ReInput.controllers.GetJoystick(int.Parse(id));
            if (pad == null) Console.WriteLine("no joystick " + id);
            return pad;
        }

        /// The plain stand-in for the renderer: each active screen with its visible texts in hierarchy order ("name: text",
        /// or a line per panel or row of [buttons], ">" before the selected one), then the other texts and the screen fade.
        public static string Screen()
        {
            var o = new System.Text.StringBuilder();
            var texts = UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.enabled && !string.IsNullOrEmpty(t.text)).OrderBy(t => Order(t.transform), StringComparer.Ordinal).ToList();
            foreach (UIScreen s in UnityEngine.Object.FindObjectsOfType<UIScreen>())
            {
                o.AppendLine("[screen] " + s.name + (s.transitionState == TransitionState.Idle ? "" : " (" + s.transitionState + ")"));
                foreach (var line in texts.Where(t => t.transform.IsChildOf(s.transform)).GroupBy(Holder))
                    o.AppendLine("    " + (line.Key == s.transform ? "" : line.Key.name + ": ") + string.Join("  ", line.Select(Item)));
            }
            foreach (Text t in texts.Where(t => t.GetComponentInParent<UIScreen>() == null))
                o.AppendLine("  " + t.name + ": " + Item(t));
            if (UnityEngine.Object.FindObjectOfType<UIManager>() is UIManager ui && ui.ScreenIsFading)
                o.AppendLine("[fade]");
            return o.ToString();
        }

        static string Order(Transform t) => t.parent == null ? "" : Order(t.parent) + t.GetSiblingIndex().ToString("D4");

        // A line per group of buttons with the texts beside them (a panel, a row); any other text on its own line.
        static Transform Holder(Text t)
        {
            UIButton b = t.GetComponentInParent<UIButton>();
            Transform p = b != null ? b.transform.parent : t.transform.parent;
            return b != null || p.GetComponentsInChildren<UIButton>().Any(x => x.transform.parent == p) ? p : t.transform;
        }

        static string Item(Text t)
        {
            string text = t.text.Replace("\n", " / ");
            UIButton b = t.GetComponentInParent<UIButton>();
            return b == null ? text : (b.IsSelected ? ">" : "") + (b is UIButtonActionBinding a ? a.ActionName + "=" : "") + "[" + text + "]";
        }

        public static string Show(string name)
        {
            GameObject go = UnityEngine.Object.FindObjectsOfType<Transform>(true).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
            if (go == null) return "no object " + name;
            var rb = go.GetComponent<Rigidbody>();
            var held = go.transform.Cast<Transform>().Select(c => c.name + (c.localEulerAngles == Vector3.zero ? "" : " " + c.localEulerAngles));
            return string.Format(CultureInfo.InvariantCulture, "{0} at {1} velocity {2} {3}", name, go.transform.position,
                rb != null ? rb.velocity : Vector3.zero, go.activeInHierarchy ? "active" : "inactive")
                + (go.transform.childCount > 0 ? "\n  holds: " + string.Join(", ", held) : "");
        }

    }
}
