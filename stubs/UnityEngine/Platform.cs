// Stand-in for UnityEngine (Unity engine core): Screen, Application, Cursor, QualitySettings, Debug, Gizmos.
using System;
using System.IO;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, Switch = 32,
        GameCoreXboxSeries = 36, GameCoreXboxOne = 37, PS5 = 38
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    internal static class Platform
    {
        internal static void Reset()
        {
            var rs = StandIn.Engine.Options.Resolutions;
            Screen._resolutions = rs != null && rs.Count > 0 ? rs.ToArray()
                : new[] { new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
            Screen._current = Screen._resolutions[Screen._resolutions.Length - 1];
            Screen._mode = FullScreenMode.FullScreenWindow;
            // The player restores the last screen mode set: "width height refreshRate mode" in the data folder.
            if (File.Exists(Screen.ModeFile))
            {
                int[] v = Array.ConvertAll(File.ReadAllText(Screen.ModeFile).Split(' '), int.Parse);
                Screen._current = new Resolution { width = v[0], height = v[1], refreshRate = v[2] };
                Screen._mode = (FullScreenMode)v[3];
            }
            Screen._width = Screen._current.width; Screen._height = Screen._current.height;
            Application.targetFrameRate = -1;
            Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
            QualitySettings.vSyncCount = 1;
        }
    }

    /// <summary>The host's display: resolutions from the engine options (the last one is the monitor's mode);
    /// SetResolution keeps what it is told, also for the next start (in the data folder).</summary>
    public static class Screen
    {
        internal static Resolution[] _resolutions = new Resolution[0];
        internal static Resolution _current;
        internal static int _width, _height;
        internal static FullScreenMode _mode;

        public static int width => _width;
        public static int height => _height;
        public static Resolution[] resolutions => (Resolution[])_resolutions.Clone();
        public static Resolution currentResolution => _current;
        public static FullScreenMode fullScreenMode { get => _mode; set => _mode = value; }
        public static bool fullScreen { get => _mode != FullScreenMode.Windowed; set => _mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            // The new size shows in width and height at once; in Unity a resolution switch takes
            // effect only after the current frame ends.
            _width = width; _height = height; _mode = fullscreenMode;
            _current = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : _current.refreshRate };
            File.WriteAllText(ModeFile, $"{width} {height} {_current.refreshRate} {(int)_mode}");
        }
        internal static string ModeFile => Path.Combine(Application.persistentDataPath, "screen.txt");
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) => SetResolution(width, height, fullscreenMode, 0);
        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, 0);
    }

    public static class Application
    {
        /// <summary>The engine option DataPath (made if missing).</summary>
        public static string persistentDataPath
        {
            get
            {
                var p = Path.GetFullPath(StandIn.Engine.Options.DataPath ?? "./save");
                try { Directory.CreateDirectory(p); } catch (IOException) { }
                return p;
            }
        }
        /// <summary>
        /// Always WindowsPlayer in this stub, whatever the host runs on; Unity reports the platform
        /// the player is actually running on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        /// <summary>
        /// Fixed at true in this stub; in Unity it is false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => StandIn.Engine.QuitRequested = true;
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    /// <summary>Log lines go to StandIn.Engine.Log; drawing calls do nothing.</summary>
    public static class Debug
    {
        public static void Log(object message) => StandIn.Engine.Log(Str(message));
        /// <summary>
        /// The context object is ignored in this stub; Unity ties the message to it so the editor
        /// can highlight that object.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => StandIn.Engine.Log("Warning: " + Str(message));
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => StandIn.Engine.Log("Error: " + Str(message));
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogException(Exception exception) => StandIn.Engine.Report(exception);
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
        static string Str(object m) => m == null ? "Null" : m.ToString();
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
