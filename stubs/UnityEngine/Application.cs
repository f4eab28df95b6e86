// Stand-in for UnityEngine.Application, Screen, QualitySettings, Cursor, Resources and Gizmos.
// Application.Quit is recorded for the host; Resources and Gizmos are inert.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum SystemLanguage { English = 10, French = 14, German = 15, Spanish = 34, Unknown = 42 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        /// <summary>True once something called <see cref="Quit()"/>; the host reads it and stops.</summary>
        public static bool QuitRequested { get; private set; }
        public static int QuitExitCode { get; private set; }
        public static event Action quitting;
        public static event Action<bool> focusChanged;

        public static bool isPlaying { get; set; } = true;
        public static bool isEditor { get; set; }
        public static bool isMobilePlatform { get; set; }
        public static bool isBatchMode { get; set; } = true;
        public static bool isFocused { get; set; } = true;
        public static bool runInBackground { get; set; } = true;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "JALMENIA";
        public static string companyName { get; set; } = "";
        public static string unityVersion => "6000.0";
        public static string identifier { get; set; } = "";
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>
        /// Unity picks a per-application folder that depends on the platform; here it is a fixed,
        /// settable folder under the system temp directory.
        /// </summary>
        public static string persistentDataPath { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "jalmenia");
        public static string dataPath { get; set; } = System.IO.Directory.GetCurrentDirectory();
        public static string streamingAssetsPath => System.IO.Path.Combine(dataPath, "StreamingAssets");

        public static void Quit() => Quit(0);
        /// <summary>
        /// Unlike Unity, which ends the player, this only records the request and exit code for the
        /// host and raises quitting at once; a later call changes nothing until ResetState clears
        /// the flag.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (QuitRequested) return;
            QuitRequested = true;
            QuitExitCode = exitCode;
            try { quitting?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>The host tells the game its window gained or lost focus (OnApplicationFocus follows).</summary>
        public static void SetFocus(bool focused)
        {
            isFocused = focused;
            focusChanged?.Invoke(focused);
            EngineLoop.Broadcast("OnApplicationFocus", focused);
        }

        /// <summary>
        /// Only logs the address, where Unity opens it in the default browser or handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log($"[Application] OpenURL {url}");

        internal static void ResetState() { QuitRequested = false; QuitExitCode = 0; }
    }

    public struct Resolution
    {
        public int width, height;
        /// <summary>
        /// Always 60 here, as a plain double, where Unity reports the display's rate as a
        /// RefreshRate struct.
        /// </summary>
        public double refreshRateRatio => 60.0;
        public override string ToString() => $"{width} x {height}";
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static Rect safeArea => new Rect(0f, 0f, width, height);
        public static Resolution currentResolution => new Resolution { width = width, height = height };
        /// <summary>
        /// Holds only the current size, whereas Unity lists every mode the display supports.
        /// </summary>
        public static Resolution[] resolutions => new[] { currentResolution };
        public static int sleepTimeout { get; set; }
        /// <summary>
        /// Only stores the values and resizes no window, unlike Unity.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static float shadowDistance { get; set; } = 150f;
        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => s_Level = index;
        public static string[] names => new[] { "Low", "Medium", "High" };
        private static int s_Level = 2;
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Resources
    {
        /// <summary>Finds an asset under a Resources folder by its path there (set by the editor's asset database).</summary>
        public static Func<string, Type, Object> Provider;
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type) => Provider?.Invoke(path, type);
        /// <summary>
        /// Always empty, unlike Unity, which returns every matching asset under the path.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object => Array.Empty<T>();
        /// <summary>
        /// Builds a fresh instance through the non-public constructor instead of returning one of
        /// Unity's built-in assets.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object => (T)Activator.CreateInstance(typeof(T), true);
        public static void UnloadUnusedAssets() { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// All Gizmos draw calls are empty here; Unity draws them in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }
}
