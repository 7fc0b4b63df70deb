// Stand-in of the Unity engine: Time, Screen, Input, Application, PlayerPrefs, Debug, textures and the rest the scripts call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using StbImageSharp;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get { return Player.time; } }
        public static float deltaTime { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 2560 by 1600 in this stub, where Unity reports the real screen's size.
        /// </summary>
        public static int width { get { return 2560; } }
        public static int height { get { return 1600; } }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; internal set; }
        public Vector2 position { get; internal set; }
        public Vector2 deltaPosition { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }

    // Fed by the console: each command queues the frames of input it makes.
    public static class Input
    {
        internal class State
        {
            public Touch[] touches = new Touch[0];
            public Vector3 mouse;
            public bool down, up;
            public float scroll;
        }

        static readonly Queue<State> pending = new Queue<State>();
        static State now = new State();
        static Vector3 lastMouse;

        internal static void Enqueue(State s) { pending.Enqueue(s); }
        internal static void NextFrame()
        {
            now = pending.Count > 0 ? pending.Dequeue() : new State { mouse = lastMouse };
            lastMouse = now.mouse;
        }
        internal static void Clear() { pending.Clear(); now = new State(); }

        public static int touchCount { get { return now.touches.Length; } }
        public static Touch GetTouch(int index) { return now.touches[index]; }
        public static Vector3 mousePosition { get { return now.mouse; } }
        public static bool GetMouseButtonDown(int button) { return button == 0 && now.down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && now.up; }
        /// <summary>
        /// Any axis name but the scroll wheel gives 0 here, where Unity throws for an axis not set
        /// up in its input manager.
        /// </summary>
        public static float GetAxis(string axisName) { return axisName == "Mouse ScrollWheel" ? now.scroll : 0; }
    }

    public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        // Unity fixes it per app; the start takes it from its command line.
        public static string persistentDataPath { get; set; } = "data";
        /// <summary>
        /// Always LinuxPlayer here, whatever the host, where Unity reports the platform the player
        /// runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static NetworkReachability internetReachability
        {
            get { return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return Environment.MachineName; } }
    }

    // Kept in a plain text file in the data folder: one "key<TAB>value" a line.
    public static class PlayerPrefs
    {
        static string loadedFrom;
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

        static Dictionary<string, string> Values()
        {
            if (loadedFrom != FilePath)
            {
                loadedFrom = FilePath;
                values.Clear();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                    }
            }
            return values;
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }
        static string Unescape(string s) { return s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\"); }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values().TryGetValue(key, out var v) ? v : defaultValue; }
        public static float GetFloat(string key)
        {
            return float.TryParse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0;
        }
        public static void SetFloat(string key, float value) { SetString(key, value.ToString(CultureInfo.InvariantCulture)); }
        /// <summary>
        /// Each call rewrites the whole file at once, where Unity keeps changes in memory until
        /// Save or quit.
        /// </summary>
        public static void SetString(string key, string value)
        {
            Values()[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, values.Select(p => Escape(p.Key) + "\t" + Escape(p.Value)));
        }
    }

    public static class Debug
    {
        static readonly object gate = new object();
        static void Write(string text) { lock (gate) Console.Out.WriteLine(text); }
        public static void Log(object message) { Write(message == null ? "Null" : message.ToString()); }
        public static void LogError(object message) { Write("Error: " + message); }
        public static void LogException(Exception e) { Write(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace); }
    }

    // Named by an alias in CameraPictureList; nothing is called on it.
    public static class Random { }

    public static class Resources
    {
        /// <summary>
        /// Does nothing here and returns nothing, where Unity frees unused assets and returns an
        /// AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public static Camera main
        {
            // Takes the first Camera on any active object, with no check of the MainCamera tag or
            // of the component being enabled, unlike Unity.
            get { return Player.objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => !(c is null)); }
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Reads the picture's size; there is no renderer to hold its pixels.
        public bool LoadImage(byte[] data)
        {
            var info = data == null ? null : ImageInfo.FromStream(new MemoryStream(data));
            if (info == null) return false;
            width = info.Value.Width;
            height = info.Value.Height;
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot are ignored in this stub; the sprite keeps only the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture }; }
    }

    // Android's Java bridge: there is no Java here, so any call fails as it does off Android.
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { throw new PlatformNotSupportedException("AndroidJavaObject: " + className); }
        protected AndroidJavaObject() { }
        public T Call<T>(string methodName, params object[] args) { throw new PlatformNotSupportedException(methodName); }
        public void Call(string methodName, params object[] args) { throw new PlatformNotSupportedException(methodName); }
        public T GetStatic<T>(string fieldName) { throw new PlatformNotSupportedException(fieldName); }
        public T CallStatic<T>(string methodName, params object[] args) { throw new PlatformNotSupportedException(methodName); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { throw new PlatformNotSupportedException("AndroidJavaClass: " + className); }
    }
}
