// Stand-in for UnityEngine (Unity engine core): Time, Application, Debug, Screen, Cursor, QualitySettings, PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Static state for the host: Time's clock fields change only through Engine.Step and Reset, so
    /// time and deltaTime give fixed-step values during FixedUpdate, while the other classes hold
    /// settable values or work on files on disk.
    /// </summary>
    public static class Time
    {
        internal static bool s_InFixedStep;
        internal static double s_Time, s_FixedTime, s_Unscaled, s_LevelLoad;
        internal static float s_DeltaTime;
        public static float time => (float)(s_InFixedStep ? s_FixedTime : s_Time);
        public static float realtimeSinceStartup => (float)s_Unscaled;
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float unscaledDeltaTime { get; internal set; }
        public static float deltaTime => s_InFixedStep ? fixedDeltaTime : s_DeltaTime;

        internal static void Reset()
        {
            s_Time = s_FixedTime = s_Unscaled = s_LevelLoad = 0;
            s_DeltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            s_InFixedStep = false;
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }

    public static class Application
    {
        public static bool QuitRequested { get; set; }
        public static bool isEditor { get; set; } // the host may run as the editor (editor-only tools)
        public static bool isPlaying => true;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer; // the player the game was built for
        public static string version { get; set; } = "1.0";
        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get
            {
                // Unity uses its own per-product folder; here the path comes from the
                // SBM_DATA_PATH environment variable, else a folder under the user's home, and it
                // is created on each read.
                string p = Environment.GetEnvironmentVariable("SBM_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "SuperBunnyMan");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        /// <summary>
        /// Only sets QuitRequested for the host to read; Unity would close the player.
        /// </summary>
        public static void Quit() => QuitRequested = true;
    }

    public static class Debug
    {
        /// <summary>
        /// Fixed at false, whereas Unity gives true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;
        static void Print(string kind, object message) => Console.WriteLine(kind + (message ?? "Null"));
        public static void Log(object message) => Print("", message);
        public static void LogError(object message) => Print("Error: ", message);
        /// <summary>
        /// Prints only the type, message and first stack-trace line; Unity logs the whole
        /// exception.
        /// </summary>
        public static void LogException(Exception exception, Object context = null) =>
            Print("Exception: ", $"{exception.GetType().FullName}: {exception.Message} {exception.StackTrace?.Split('\n')[0].Trim()}");

        /// <summary>
        /// DrawLine and DrawRay do nothing here; Unity draws them in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true)
        {
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static int width => currentResolution.width;
        public static int height => currentResolution.height;
        public static bool fullScreen { get; set; } = true;

        /// <summary>
        /// Takes effect at once here; Unity applies the change when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0)
        {
            currentResolution = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate == 0 ? currentResolution.refreshRate : preferredRefreshRate };
            fullScreen = fullscreen;
        }
    }

    public static class ScreenCapture
    {
        // Nothing is rendered here: the PNG is blank (black), Screen's size times superSize.
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            int width = Screen.width * Math.Max(1, superSize), height = Screen.height * Math.Max(1, superSize);
            using var file = File.Create(filename);
            file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            BitConverter.GetBytes(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(width)).CopyTo(header, 0);
            BitConverter.GetBytes(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(height)).CopyTo(header, 4);
            header[8] = 8; // 8 bits a channel, RGB
            header[9] = 2;
            Chunk(file, "IHDR", header);
            var data = new MemoryStream();
            using (var z = new System.IO.Compression.ZLibStream(data, System.IO.Compression.CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + width * 3]; // filter byte 0, then the pixels
                for (int y = 0; y < height; y++) z.Write(row);
            }
            Chunk(file, "IDAT", data.ToArray());
            Chunk(file, "IEND", Array.Empty<byte>());
        }

        static void Chunk(Stream file, string type, byte[] data)
        {
            byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            file.Write(BitConverter.GetBytes(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(data.Length)));
            file.Write(body);
            file.Write(BitConverter.GetBytes(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(~crc)));
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }
    public enum ShadowResolution { Low = 0, Medium = 1, High = 2, VeryHigh = 3 }

    public static class QualitySettings
    {
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.VeryHigh;
        public static int shadowCascades { get; set; } = 4;
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; } = 1;
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_Values;
        /// <summary>
        /// Unity keeps prefs in a platform store; here they are tab-separated lines in this file,
        /// read on first use and written only by Save.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int i = line.IndexOf('\t');
                        if (i > 0) s_Values[Unescape(line.Substring(0, i))] = Unescape(line.Substring(i + 1));
                    }
                return s_Values;
            }
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s) => s.Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\");
        static string Get(string key) => Values.TryGetValue(key, out string v) ? v : null;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static string GetString(string key, string defaultValue = "") => Get(key) ?? defaultValue;

        public static void Save() => File.WriteAllLines(FilePath, Values.Select(kv => Escape(kv.Key) + "\t" + Escape(kv.Value)));

        internal static void Reset() => s_Values = null;
    }
}
