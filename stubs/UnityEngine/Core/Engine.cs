// Stand-in for Unity's player loop (Unity engine core): frame stepping, lifecycle messages, destruction, host API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        sealed class Scope : IDisposable
        {
            bool m_Disposed;

            public void Dispose()
            {
                if (m_Disposed) return;
                m_Disposed = true;
                if (--s_Building > 0) return;
                while (s_Deferred.Count > 0)
                {
                    Component[] batch = s_Deferred.ToArray();
                    s_Deferred.Clear();
                    foreach (Component c in batch) Wake(c);
                }
            }
        }

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Component> s_Deferred = new List<Component>();
        static readonly List<(Object obj, double at)> s_PendingDestroy = new List<(Object, double)>();
        static readonly Dictionary<(Type, string), MethodInfo[]> s_Methods = new Dictionary<(Type, string), MethodInfo[]>();
        static int s_Building;

        public static IDisposable Building()
        {
            s_Building++;
            return new Scope();
        }

        public static GameObject Prefab(string name)
        {
            var g = new GameObject(name);
            SetAsset(g, true);
            return g;
        }

        // Set by the host when this process plays with another one (Steam stand-in): frames then keep to the wall
        // clock at 60 per second, as a frame-limited player would (late frames are not made up for).
        public static bool RealTime;
        static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();
        static double s_FrameDue;

        public static void Step()
        {
            if (RealTime)
            {
                double wait = s_FrameDue - s_Clock.Elapsed.TotalSeconds;
                if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
                s_FrameDue = Math.Max(s_FrameDue, s_Clock.Elapsed.TotalSeconds) + FrameTime;
            }
            // Unlike Unity, which measures real elapsed time, every frame counts exactly
            // FrameTime, even when RealTime makes Step wait for the wall clock.
            Time.unscaledDeltaTime = FrameTime;
            Time.s_DeltaTime = Math.Min(FrameTime, Time.maximumDeltaTime) * Time.timeScale;
            Time.s_Unscaled += FrameTime;
            Time.s_Time += Time.s_DeltaTime;
            RunStarts();
            while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-6)
            {
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_InFixedStep = true;
                try
                {
                    Broadcast("FixedUpdate");
                    if (Physics.autoSimulation) Physics.Simulate(Time.fixedDeltaTime);
                    Coroutine.Resume(Coroutine.Wait.Fixed);
                }
                finally
                {
                    Time.s_InFixedStep = false;
                }
            }
            RunStarts();
            Broadcast("Update");
            Coroutine.Resume(Coroutine.Wait.Frame);
            Broadcast("LateUpdate");
            Coroutine.Resume(Coroutine.Wait.EndOfFrame);
            RunDestroys();
            SceneManager.ProcessPending();
            Time.frameCount++;
        }

        public static void Reset()
        {
            s_Building = 0;
            RealTime = false;
            s_Deferred.Clear();
            DestroyAll();
            s_Objects.Clear();
            s_PendingDestroy.Clear();
            Coroutine.Reset();
            Time.Reset();
            SceneManager.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            Application.QuitRequested = false;
        }

        internal static void Register(GameObject g) => s_Objects.Add(g);
        internal static IEnumerable<GameObject> LiveObjects() => s_Objects.Where(g => !g.m_Destroyed).ToArray();

        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            IEnumerable<GameObject> objs = LiveObjects().Where(g => includeInactive || g.activeInHierarchy);
            return type == typeof(GameObject) ? objs : objs.SelfAndComponents(type);
        }

        internal static void RemoveRef<T>(this List<T> list, T item) where T : class
        {
            int i = list.FindIndex(x => ReferenceEquals(x, item));
            if (i >= 0) list.RemoveAt(i);
        }

        static IEnumerable<Object> SelfAndComponents(this IEnumerable<GameObject> objs, Type type) =>
            objs.SelectMany(g => g.m_Components).Where(type.IsInstanceOfType);

        internal static void SetAsset(GameObject root, bool asset)
        {
            foreach (GameObject g in root.SelfAndDescendants())
            {
                if (g.m_IsAsset == asset) continue;
                g.m_IsAsset = asset;
                if (asset)
                {
                    s_Objects.RemoveRef(g);
                    g.m_Scene = 0;
                }
                else
                {
                    s_Objects.Add(g);
                    g.m_Scene = SceneManager.ActiveHandle;
                }
            }
        }

        // Lifecycle

        internal static void Wake(Component c)
        {
            if (s_Building > 0)
            {
                if (!s_Deferred.Exists(d => ReferenceEquals(d, c))) s_Deferred.Add(c);
                return;
            }
            GameObject g = c.m_GameObject;
            if (!c || !g.IsLive || !g.activeInHierarchy) return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                SendTo(c, "Awake");
            }
            if (c is Behaviour b && b.m_Enabled && !b.m_OnEnableCalled && c && g.activeInHierarchy)
            {
                b.m_OnEnableCalled = true;
                SendTo(c, "OnEnable");
            }
        }

        internal static void Disable(Behaviour b)
        {
            b.m_OnEnableCalled = false;
            SendTo(b, "OnDisable");
        }

        internal static void Activate(GameObject root)
        {
            foreach (GameObject g in root.SelfAndDescendants())
                if (g.activeInHierarchy)
                    foreach (Component c in g.m_Components.ToArray()) Wake(c);
        }

        /// The application quits: every object goes, as Unity destroys them (their OnDisable and OnDestroy run).
        public static void DestroyAll()
        {
            // again for objects made while destroying (e.g. MEC's runner, by a coroutine started in OnDestroy)
            for (int pass = 0; pass < 4 && s_Objects.Count > 0; pass++)
                foreach (GameObject g in s_Objects.Where(g => g.m_Transform.m_Parent == null).ToArray()) Object.DestroyImmediate(g);
        }

        internal static void Deactivate(GameObject root)
        {
            foreach (GameObject g in root.SelfAndDescendants())
            {
                Coroutine.StopWhere(co => ReferenceEquals(co.m_Owner.m_GameObject, g));
                foreach (Component c in g.m_Components.ToArray())
                    if (c is Behaviour b && b.m_OnEnableCalled) Disable(b);
            }
        }

        static void RunStarts()
        {
            foreach (Component c in LiveObjects().SelectMany(g => g.m_Components).ToArray())
                if (c is Behaviour b && !b.m_Started && b && b.isActiveAndEnabled)
                {
                    b.m_Started = true;
                    SendTo(b, "Start");
                }
        }

        static void Broadcast(string message)
        {
            foreach (Component c in LiveObjects().SelectMany(g => g.m_Components).ToArray())
                if (c is Behaviour b && b.m_Started && b && b.isActiveAndEnabled) SendTo(b, message);
        }

        // Destruction

        internal static void ScheduleDestroy(Object obj, double at) => s_PendingDestroy.Add((obj, at));

        static void RunDestroys()
        {
            while (true)
            {
                var due = s_PendingDestroy.Where(p => p.at <= Time.s_Time + 1e-6).ToList();
                if (due.Count == 0) return;
                s_PendingDestroy.RemoveAll(p => p.at <= Time.s_Time + 1e-6);
                foreach (var p in due) Object.DestroyImmediate(p.obj);
            }
        }

        internal static void DestroyGameObject(GameObject root)
        {
            GameObject[] all = root.SelfAndDescendants().ToArray();
            if (root.IsLive && root.activeInHierarchy) Deactivate(root);
            foreach (GameObject g in all)
                foreach (Component c in g.m_Components.ToArray())
                    if (c.m_Awoken && g.IsLive) SendTo(c, "OnDestroy");
            root.m_Transform.m_Parent?.m_Children.RemoveRef(root.m_Transform);
            root.m_Transform.m_Parent = null;
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components) Forget(c);
                g.m_Destroyed = true;
                s_Objects.RemoveRef(g);
            }
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + c.name + "'.");
                return;
            }
            bool live = c.m_GameObject.IsLive;
            if (c is Behaviour b && b.m_OnEnableCalled) Disable(b);
            if (live && c.m_Awoken) SendTo(c, "OnDestroy");
            c.m_GameObject.m_Components.RemoveRef(c);
            Forget(c);
        }

        static void Forget(Component c)
        {
            c.m_Destroyed = true;
            Coroutine.StopWhere(co => ReferenceEquals(co.m_Owner, c));
        }

        // Messages by reflection (any access level, cached per type)

        static MethodInfo[] Methods(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out MethodInfo[] found)) return found;
            var list = new List<MethodInfo>();
            // Walks the base types up to, but not including, Object, and leaves out a method whose
            // override was already found, so one message does not run both an override and its
            // base.
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && !list.Any(o => o.GetBaseDefinition() == m)));
            return s_Methods[(type, name)] = list.ToArray();
        }

        internal static bool SendTo(Object target, string name, object arg = null)
        {
            MethodInfo[] ms = Methods(target.GetType(), name);
            MethodInfo m = arg == null ? ms.FirstOrDefault(x => x.GetParameters().Length == 0) : null;
            m ??= ms.FirstOrDefault(x => x.GetParameters().Length == 1 && (arg == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
                ?? ms.FirstOrDefault(x => x.GetParameters().Length == 0);
            if (m == null) return false;
            Invoke(target, m, m.GetParameters().Length == 0 ? null : new[] { arg });
            return true;
        }

        static void Invoke(Object target, MethodInfo m, object[] args)
        {
            try
            {
                object result = m.Invoke(target, args);
                // A message method that returns an IEnumerator on a MonoBehaviour is started as a
                // coroutine, as Unity does for Start.
                if (result is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
    }
}
