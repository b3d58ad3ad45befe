// Stand-in for UnityEngine.Application, SystemInfo, Time, Screen and Input (fed by the host's touches).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        internal static void ClearLogHandlers() => logMessageReceived = null;
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var h = logMessageReceived;
            if (h == null) return;
            foreach (LogCallback d in h.GetInvocationList())
            {
                try { d(condition, stackTrace, type); }
                catch (Exception e) { Console.WriteLine("Exception: (in a log handler) " + e); }
            }
        }

        /// <summary>UNITY_PERSISTENT_DATA_PATH, else persistent/ under the working folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        static Assembly GameAssembly =>
            AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Game") ?? Assembly.Load("Game");

        /// <summary>The Version of src/Game.csproj (its informational version without a source revision).</summary>
        public static string version
        {
            get
            {
                var v = GameAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "";
                int plus = v.IndexOf('+');
                return plus < 0 ? v : v.Substring(0, plus);
            }
        }
        public static string productName => GameAssembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? "";

        public static SystemLanguage systemLanguage
        {
            get
            {
                var lang = Environment.GetEnvironmentVariable("LANG") ?? "";
                // Only Japanese and French are told apart, by the start of the LANG environment
                // variable; any other or unset LANG gives English, where Unity reports the
                // device's language and can return any SystemLanguage value.
                if (lang.StartsWith("ja")) return SystemLanguage.Japanese;
                if (lang.StartsWith("fr")) return SystemLanguage.French;
                return SystemLanguage.English;
            }
        }

        // The app reaches its server over this machine's network.
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// Only prints the URL, where Unity hands it to the device's browser or to the app that
        /// handles it.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);

        public static void Quit()
        {
            PlayerPrefs.Flush();
            Console.WriteLine("Quit");
            Host.quitRequested = true;
        }
    }

    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static string deviceModel => Environment.MachineName + " (" + RuntimeInformation.OSArchitecture + ")";
    }

    public static class Time
    {
        internal static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        internal static float frameTime, lastFrameTime;
        internal static float Now => (float)clock.Elapsed.TotalSeconds;

        /// <summary>Seconds since the start (the engine's reset), read at the start of the frame.</summary>
        public static float time => frameTime;
        public static float deltaTime => frameTime - lastFrameTime;
        internal static void Reset() { clock.Restart(); frameTime = lastFrameTime = 0; }
        internal static void NextFrame() { lastFrameTime = frameTime; frameTime = Now; }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed portrait size, where Unity reports the current screen or window size in pixels.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public static class Input
    {
        internal static Vector3 position;
        internal static bool held, down, up;

        public static Vector3 mousePosition => position;
        /// <summary>
        /// Any button other than 0 always reads as not pressed, where Unity also tracks the right
        /// and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;

        static readonly Queue<(int kind, Vector3 at)> queue = new Queue<(int, Vector3)>();   // 0 down, 1 move, 2 up

        internal static void Enqueue(int kind, float x, float y) { lock (queue) queue.Enqueue((kind, new Vector3(x, y, 0))); }
        internal static bool Idle { get { lock (queue) return queue.Count == 0; } }

        /// <summary>One queued touch change a frame, so a press and its release fall in different frames.</summary>
        internal static void NextFrame()
        {
            down = up = false;
            lock (queue)
            {
                if (queue.Count == 0) return;
                var (kind, at) = queue.Dequeue();
                position = at;
                if (kind == 0) { down = !held; held = true; }
                else if (kind == 2) { up = held; held = false; }
            }
        }

        internal static void Reset() { lock (queue) queue.Clear(); position = Vector3.zero; held = down = up = false; }
    }
}
