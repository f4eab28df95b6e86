// Stand-in for UnityEngine.SceneManagement. A scene load is a reload the host performs: at the end of the frame
// the engine destroys the scene's objects (not those kept with DontDestroyOnLoad) and calls the loader the host
// registered (SceneManager.Loader), which builds the scene's objects again.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public string path => name == null ? "" : $"Assets/Scenes/{name}.unity";
        public bool isLoaded => m_Handle != 0;
        public bool IsValid() => m_Handle != 0;
        public int rootCount => GetRootGameObjects().Length;
        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject g in EngineLoop.AllGameObjects())
                if (g.transform.parent == null && g.scene == this) list.Add(g);
            return list.ToArray();
        }

        internal static Scene DontDestroyOnLoadScene => new Scene { m_Handle = -1, name = "DontDestroyOnLoad", buildIndex = -1 };

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene o) => m_Handle == o.m_Handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        private static readonly List<string> s_BuildScenes = new List<string> { "Main" };
        private static Scene s_Active = new Scene { m_Handle = 1, name = "Main", buildIndex = 0 };
        private static Scene? s_Pending;
        private static int s_NextHandle = 2;

        /// <summary>
        /// Registered by the host: builds the objects of the scene being loaded (called at the end of the frame
        /// in which LoadScene was called, after the old scene's objects were destroyed).
        /// </summary>
        public static Action<Scene> Loader { get; set; }

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>The host names the scenes of the build, in build-index order; the first becomes the active scene.</summary>
        public static void SetBuildScenes(params string[] names)
        {
            s_BuildScenes.Clear();
            s_BuildScenes.AddRange(names);
            s_Active = new Scene { m_Handle = s_NextHandle++, name = names.Length > 0 ? names[0] : "Main", buildIndex = 0 };
        }

        public static int sceneCount => 1;
        public static int sceneCountInBuildSettings => s_BuildScenes.Count;
        public static Scene GetActiveScene() => s_Active;
        public static Scene GetSceneAt(int index) => s_Active;
        public static Scene GetSceneByName(string name) => s_Active.name == name ? s_Active : default;
        public static bool SetActiveScene(Scene scene) => scene == s_Active;

        /// <summary>The last load requested (for hosts and tests); null when none.</summary>
        public static string LastLoadRequested { get; private set; }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            int index = s_BuildScenes.IndexOf(sceneName);
            if (index < 0) { Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings."); return; }
            Request(sceneName, index);
        }
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= s_BuildScenes.Count) { Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded."); return; }
            Request(s_BuildScenes[sceneBuildIndex], sceneBuildIndex);
        }

        private static void Request(string name, int index)
        {
            LastLoadRequested = name;
            s_Pending = new Scene { m_Handle = s_NextHandle++, name = name, buildIndex = index };
        }

        internal static Scene? TakePendingLoad() { Scene? p = s_Pending; s_Pending = null; return p; }

        internal static void CompleteLoad(Scene scene)
        {
            Scene old = s_Active;
            sceneUnloaded?.Invoke(old);
            s_Active = scene;
            activeSceneChanged?.Invoke(old, scene);
            try { EngineLoop.BuildScene(() => Loader?.Invoke(scene)); } catch (Exception e) { Debug.LogException(e); }
            sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        }

        internal static void ResetState() { s_Pending = null; LastLoadRequested = null; }
    }
}
