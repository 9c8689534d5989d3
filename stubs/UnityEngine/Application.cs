// Stand-in for the Unity engine's Application, Time, Debug, Input, KeyCode, PlayerPrefs, Handheld
// and AndroidJavaClass / AndroidJavaObject (UnityEngine). Time is the simulated clock EngineHost
// advances; input is what the host sets; PlayerPrefs live in PlayerPrefs.json in
// persistentDataPath; there is no phone, browser or Java here.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        IPhonePlayer = 8,
        Android = 11,
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork,
    }

    public static class Application
    {
        public static bool isPlaying => true;

        /// <summary>Frames per second of the simulated clock; unset (-1) means 60.</summary>
        public static int targetFrameRate = -1;

        public static RuntimePlatform platform => RuntimePlatform.Android;

        /// <summary>NotReachable when the environment variable GAME_OFFLINE is 1.</summary>
        public static NetworkReachability internetReachability =>
            System.Environment.GetEnvironmentVariable("GAME_OFFLINE") == "1"
                ? NetworkReachability.NotReachable
                : NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>The environment variable GAME_DATA_PATH, else ./save; created if missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = System.Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Directory.GetCurrentDirectory(), "save");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>There is no browser: the address is logged and kept in EngineHost.openedUrls.</summary>
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
            EngineHost.openedUrls.Add(url);
        }

        /// <summary>Saves PlayerPrefs, as quitting does, and tells the host to stop.</summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            EngineHost.quitRequested = true;
        }
    }

    public static class Time
    {
        internal static double now;
        internal static double realNow;
        internal static float frameDelta;
        internal static float unscaledDelta;

        public static float timeScale = 1f;

        public static float time => (float)now;

        /// <summary>The frame's scaled delta; inside the fixed steps, the fixed step.</summary>
        public static float deltaTime => EngineHost.inFixedStep ? fixedDeltaTime : frameDelta;

        public static float unscaledDeltaTime => unscaledDelta;

        public static float fixedDeltaTime => 0.02f;

        public static float realtimeSinceStartup => (float)realNow;
    }

    public static class Debug
    {
        public static bool isDebugBuild => true;

        public static void Log(object message)
        {
            Console.WriteLine("[Log] " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("[Error] " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("[Exception] " + exception);
        }
    }

    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
        Joystick1Button0 = 350,
        Joystick1Button1, Joystick1Button2, Joystick1Button3, Joystick1Button4, Joystick1Button5,
        Joystick1Button6, Joystick1Button7, Joystick1Button8, Joystick1Button9, Joystick1Button10,
        Joystick1Button11, Joystick1Button12, Joystick1Button13, Joystick1Button14, Joystick1Button15,
        Joystick1Button16, Joystick1Button17, Joystick1Button18, Joystick1Button19,
    }

    /// <summary>The state EngineHost.SetKey and Press give; a key is "down" in the frame it went down only.</summary>
    public static class Input
    {
        public static bool GetKey(KeyCode key)
        {
            return EngineHost.KeyHeld(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return EngineHost.KeyDown(key);
        }

        public static bool GetMouseButton(int button)
        {
            return EngineHost.KeyHeld(KeyCode.Mouse0 + button);
        }
    }

    /// <summary>Kept in memory and written to PlayerPrefs.json by Save; a key holds one type of value.</summary>
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, string> strings = new Dictionary<string, string>();
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
        }

        static Store store;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Store Data
        {
            get
            {
                if (store == null)
                {
                    try
                    {
                        store = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) : null;
                    }
                    catch (JsonException)
                    {
                        store = null;
                    }
                    store = store ?? new Store();
                }
                return store;
            }
        }

        /// <summary>Forgets the values in memory; the next use reads the file again.</summary>
        internal static void DropCache()
        {
            store = null;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Data.strings.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Data.ints.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            DeleteKey(key);
            Data.strings[key] = value;
        }

        public static void SetInt(string key, int value)
        {
            DeleteKey(key);
            Data.ints[key] = value;
        }

        public static void DeleteKey(string key)
        {
            Data.strings.Remove(key);
            Data.ints.Remove(key);
            Data.floats.Remove(key);
        }

        public static void Save()
        {
            if (store != null)
            {
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(store));
            }
        }
    }

    public static class Handheld
    {
        /// <summary>No phone to shake: logged and counted in EngineHost.vibrations.</summary>
        public static void Vibrate()
        {
            EngineHost.vibrations++;
            Debug.Log("Vibrate");
        }
    }

    /// <summary>Logs each call it is given, the class and the method; answers its type's default.</summary>
    public class AndroidJavaObject : IDisposable
    {
        readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        public void CallStatic(string methodName, params object[] args)
        {
            CallStatic<object>(methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Debug.Log("AndroidJava: " + className + "." + methodName);
            return default(T);
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
