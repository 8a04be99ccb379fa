// Stand-in for the Unity engine: Application and PlayerPrefs; saved data lives in a folder given by the setting GAME_SAVEDATA
// (default savedata/ under the working directory); GAME_IS_EDITOR=1 runs the player as the editor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        Russian = 30,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42
    }

    public static class Application
    {
        public static bool isEditor
        {
            get { return Environment.GetEnvironmentVariable("GAME_IS_EDITOR") == "1"; }
        }

        public static bool isPlaying
        {
            // Always true; in Unity it is false in the editor outside play mode.
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            // Only ever a Linux value, whatever the host system.
            get { return isEditor ? RuntimePlatform.LinuxEditor : RuntimePlatform.LinuxPlayer; }
        }

        public static string persistentDataPath
        {
            get
            {
                string path = Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_SAVEDATA") ?? "savedata");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath
        {
            get { return Path.GetDirectoryName(Resources.Root ?? Directory.GetCurrentDirectory()); }
        }

        public static string identifier
        {
            // Fixed, unlike Unity, which reports the build's own identifier and version.
            get { return "game.standin"; }
        }

        public static string version
        {
            get { return "1.0"; }
        }

        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        public static SystemLanguage systemLanguage
        {
            // Always English, so Lang starts in English here, while Unity reports the device
            // language.
            get { return SystemLanguage.English; }
        }

        public static void Quit()
        {
            Console.WriteLine("Application.Quit");
            // Only sets a flag instead of closing the player as Unity does.
            EngineHost.QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("Application.OpenURL " + url);
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); }
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null)
                    _values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                return _values;
            }
        }

        internal static void Forget()
        {
            _values = null;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value.ToString();
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out string v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void Save()
        {
            // Changes reach the file only here; Unity also writes PlayerPrefs to disk when the
            // application quits.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }
}
