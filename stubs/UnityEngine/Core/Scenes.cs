// Stand-in for UnityEngine.SceneManagement and Resources (Unity engine core): scenes switched at end of frame, registered assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

        public static void Register(string path, Object asset) => s_Assets[path] = asset;
        internal static void Reset() => s_Assets.Clear();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (s_Assets.TryGetValue(path, out Object o) && systemTypeInstance.IsInstanceOfType(o)) return o;
            // When nothing of the requested type is registered under the path, a new asset-type
            // instance is returned. Unity returns null when no asset exists at the path.
            return Inspector.IsAssetType(systemTypeInstance) ? (Object)Activator.CreateInstance(systemTypeInstance) : null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal Scene(int handle) => m_Handle = handle;
        SceneManager.Info Info => SceneManager.s_Scenes.TryGetValue(m_Handle, out SceneManager.Info i) ? i : null;

        public string name => Info?.Name;
        public int buildIndex => Info?.BuildIndex ?? -1;
        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            return Engine.LiveObjects().Where(g => g.m_Scene == h && g.m_Transform.m_Parent == null).ToArray();
        }

        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal class Info
        {
            public string Name;
            public int BuildIndex;
        }

        internal const int DontDestroyScene = -1;
        internal static readonly Dictionary<int, Info> s_Scenes = new Dictionary<int, Info>();
        static int s_NextHandle;
        static (string name, LoadSceneMode mode, AsyncOperation op)? s_Pending;

        public static string[] BuildList { get; set; } = new string[0];
        public static Action<string> SceneBuilder { get; set; }
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        internal static int ActiveHandle { get; private set; }

        static SceneManager() => Reset();

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_Scenes[DontDestroyScene] = new Info { Name = "DontDestroyOnLoad", BuildIndex = -1 };
            ActiveHandle = s_NextHandle = 1;
            s_Scenes[ActiveHandle] = new Info { Name = "", BuildIndex = -1 };
            s_Pending = null;
            sceneLoaded = null;
            BuildList = new string[0];
            SceneBuilder = null;
        }

        internal static Scene SceneOf(int handle) => new Scene(handle);
        internal static string PathOf(string name) => $"Assets/Scenes/{name}.unity";
        static string NameOf(string nameOrPath) => nameOrPath.Contains('/') ? Path.GetFileNameWithoutExtension(nameOrPath) : nameOrPath;

        public static int sceneCountInBuildSettings => BuildList.Length;
        public static Scene GetActiveScene() => new Scene(ActiveHandle);

        public static Scene GetSceneByName(string name) => Loaded(i => i.Name == NameOf(name));
        public static Scene GetSceneByPath(string scenePath) => Loaded(i => PathOf(i.Name) == scenePath);
        static Scene Loaded(Func<Info, bool> match) => new Scene(s_Scenes.FirstOrDefault(kv => kv.Key > 0 && match(kv.Value)).Key);

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneBuildIndex, mode);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= BuildList.Length)
            {
                Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded because it is not in the build list.");
                return null;
            }
            return LoadSceneAsync(BuildList[sceneBuildIndex], mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            string name = NameOf(sceneName);
            if (Array.IndexOf(BuildList, name) < 0)
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            // Only one load is held pending. A second request before ProcessPending replaces the
            // first, and the first's AsyncOperation is then never completed here. Unity runs both
            // loads.
            s_Pending = (name, mode, op);
            return op;
        }

        internal static void ProcessPending()
        {
            if (s_Pending == null) return;
            var (name, mode, op) = s_Pending.Value;
            s_Pending = null;
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject g in Engine.LiveObjects().Where(g => g.m_Transform.m_Parent == null && g.m_Scene != DontDestroyScene).ToArray())
                    Object.DestroyImmediate(g);
                foreach (int h in s_Scenes.Keys.Where(h => h > 0).ToArray()) s_Scenes.Remove(h);
            }
            int handle = ++s_NextHandle;
            s_Scenes[handle] = new Info { Name = name, BuildIndex = Array.IndexOf(BuildList, name) };
            int previous = ActiveHandle;
            ActiveHandle = handle;
            using (Engine.Building()) SceneBuilder?.Invoke(name);
            if (mode == LoadSceneMode.Additive) ActiveHandle = previous;
            else Time.s_LevelLoad = Time.s_Time;
            sceneLoaded?.Invoke(new Scene(handle), mode);
            op.Complete();
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) =>
            buildIndex >= 0 && buildIndex < SceneManager.BuildList.Length ? SceneManager.PathOf(SceneManager.BuildList[buildIndex]) : "";
        public static int GetBuildIndexByScenePath(string scenePath) =>
            Array.IndexOf(SceneManager.BuildList, Path.GetFileNameWithoutExtension(scenePath));
    }
}
