// Stand-in for the Unity engine, not Unity itself: the engine members that the SelvoVik SDK calls,
// plus a player loop (Host) that a program runs for a span of real time, and the taps it queues.
// Nothing is rendered: each frame's GUI calls are kept in Host.drawn (in screen pixels) and printed when they change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Only a component is removed, and at once. A GameObject passed here stays in
        /// GameObject.all, whereas Unity destroys the whole object at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            var component = obj as MonoBehaviour;
            if (component != null) component.gameObject.components.Remove(component);
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<MonoBehaviour> components = new List<MonoBehaviour>();
        public string name;

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
        }

        public T AddComponent<T>() where T : MonoBehaviour
        {
            var component = Activator.CreateInstance<T>();
            component.gameObject = this;
            components.Add(component);
            component.SendMessage("Awake");
            return component;
        }
    }

    public class MonoBehaviour : Object
    {
        class Routine
        {
            internal MonoBehaviour owner;
            internal IEnumerator body;
            internal double resumeAt;
            internal WWW www;
        }

        static readonly List<Routine> routines = new List<Routine>();
        internal bool started;
        public GameObject gameObject { get; internal set; }
        internal bool alive { get { return gameObject.components.Contains(this); } }

        public void StartCoroutine(IEnumerator routine)
        {
            var r = new Routine { owner = this, body = routine };
            if (Step(r)) routines.Add(r);
        }

        static bool Step(Routine r)
        {
            try
            {
                if (!r.body.MoveNext()) return false;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
            var wait = r.body.Current as WaitForSeconds;
            // WaitForSeconds is timed here on the real-time stopwatch, whereas Unity uses scaled
            // game time.
            r.resumeAt = wait != null ? Host.time + wait.seconds : 0;
            r.www = r.body.Current as WWW;
            return true;
        }

        internal static void ResumeCoroutines()
        {
            foreach (var r in routines.ToList())
            {
                if ((r.www != null && !r.www.isDone) || Host.time < r.resumeAt) continue;
                if (!r.owner.alive || !Step(r)) routines.Remove(r);
            }
        }

        // Messages are found by name whatever their access, as Unity finds them.
        internal void SendMessage(string name)
        {
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                try
                {
                    method.Invoke(this, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogError(e.InnerException);
                }
                return;
            }
        }
    }

    // The player loop: each frame runs Start (once), FixedUpdate, Update, the coroutines, then OnGUI with the queued tap.
    public static class Host
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly Queue<Vector3> taps = new Queue<Vector3>();
        public static List<string> drawn = new List<string>();
        static string lastScreen = "";
        internal static double time { get { return clock.Elapsed.TotalSeconds; } }

        public static void Tap(float x, float y)
        {
            taps.Enqueue(new Vector3(x, y, 0));
        }

        public static void Run(float seconds)
        {
            var end = time + seconds;
            do
            {
                Frame();
                Thread.Sleep(16);
            } while (time < end);
        }

        static void Frame()
        {
            var components = GameObject.all.SelectMany(g => g.components).ToList();
            foreach (var c in components.Where(c => !c.started))
            {
                c.started = true;
                if (c.alive) c.SendMessage("Start");
            }
            // FixedUpdate runs exactly once per frame here, whereas Unity runs it on its fixed
            // timestep, zero or more times per frame.
            foreach (var name in new[] { "FixedUpdate", "Update" })
            {
                foreach (var c in components.Where(c => c.alive)) c.SendMessage(name);
            }
            MonoBehaviour.ResumeCoroutines();
            Event.current = new Event { tap = taps.Count > 0 ? taps.Dequeue() : (Vector3?)null };
            drawn = new List<string>();
            foreach (var c in components.Where(c => c.alive))
            {
                GUI.matrix = Matrix4x4.identity;
                // OnGUI is called once per frame with a single event here, whereas Unity calls it
                // once for each GUI event, such as layout and repaint.
                c.SendMessage("OnGUI");
            }
            var screen = drawn.Count > 0 ? string.Join("; ", drawn) : "nothing drawn";
            if (screen != lastScreen) Console.WriteLine("screen: " + screen);
            lastScreen = screen;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AddComponentMenuAttribute : Attribute
    {
        public AddComponentMenuAttribute(string menuName) { }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    // Loads an http(s) or file:// URL in the background.
    public class WWW
    {
        static readonly HttpClient http = new HttpClient();
        readonly Task<byte[]> load;
        readonly string url;

        public WWW(string url)
        {
            this.url = url;
            load = Load(url);
        }

        static async Task<byte[]> Load(string url)
        {
            if (url.StartsWith("file://")) return await File.ReadAllBytesAsync(url.Substring("file://".Length));
            return await http.GetByteArrayAsync(url);
        }

        public bool isDone { get { return load.IsCompleted; } }
        public string error { get { return load.IsFaulted ? load.Exception.InnerException.Message : null; } }
        /// <summary>
        /// Unity decodes the downloaded image into the texture, but this one only carries the file
        /// name and the raw bytes.
        /// </summary>
        public Texture2D texture { get { return new Texture2D(0, 0) { name = Path.GetFileName(url), bytes = load.Result }; } }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }
    }

    public class Texture : Object
    {
        public string name = "";
    }

    // Holds its bytes; no image is decoded or drawn.
    public class Texture2D : Texture
    {
        internal byte[] bytes = new byte[0];

        public Texture2D(int width, int height) { }
        /// <summary>
        /// SetPixel and Apply do nothing here, whereas Unity stores the pixels and uploads them.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }

        /// <summary>
        /// The loaded bytes come back as they are, with no PNG encoding as Unity does.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            return bytes;
        }
    }

    public class Event
    {
        public static Event current;
        internal Vector3? tap;
        internal bool used;

        public void Use()
        {
            used = true;
        }
    }

    public class GUIStyle
    {
        public bool wordWrap;
    }

    public static class GUI
    {
        public static Matrix4x4 matrix = Matrix4x4.identity;
        /// <summary>
        /// depth and color are stored here but never read, whereas Unity uses them for draw order
        /// and tint.
        /// </summary>
        public static int depth;
        public static Color color;

        static Rect ToScreen(Rect r)
        {
            return new Rect(r.x * matrix.m00 + matrix.m03, r.y * matrix.m11 + matrix.m13, r.width * matrix.m00, r.height * matrix.m11);
        }

        static void Draw(string kind, Rect position, string what)
        {
            var r = ToScreen(position);
            Host.drawn.Add(string.Format("{0} {1:0},{2:0} {3:0}x{4:0} {5}", kind, r.x, r.y, r.width, r.height, what));
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            Draw("image", position, image == null ? "" : image.name);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Draw("label", position, text);
        }

        // True when this frame's tap, turned into GUI coordinates through matrix, falls in position and is not used yet.
        public static bool Button(Rect position, Texture image, GUIStyle style)
        {
            // Unlike Unity's button, this one never calls Use on the event. Every overlapping
            // button drawn later in the same frame also reports the tap.
            Draw("button", position, image == null ? "" : image.name);
            var e = Event.current;
            if (e == null || e.used || e.tap == null) return false;
            float x = (e.tap.Value.x - matrix.m03) / matrix.m00, y = (e.tap.Value.y - matrix.m13) / matrix.m11;
            return x >= position.xMin && x < position.xMax && y >= position.yMin && y < position.yMax;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMin { get { return x; } }
        public float yMin { get { return y; } }
        public float xMax { get { return x + width; } }
        public float yMax { get { return y + height; } }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black { get { return new Color(0, 0, 0, 1); } }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Quaternion
    {
        public static Quaternion identity { get { return new Quaternion(); } }
    }

    // Scale and move only; rotation is not kept.
    public struct Matrix4x4
    {
        public float m00, m11, m03, m13;

        public static Matrix4x4 identity { get { return new Matrix4x4 { m00 = 1, m11 = 1 }; } }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            return new Matrix4x4 { m00 = s.x, m11 = s.y, m03 = pos.x, m13 = pos.y };
        }
    }

    public enum RuntimePlatform { Android, IPhonePlayer }
    public enum SystemLanguage { English }
    public enum ScreenOrientation { Unknown, Portrait, LandscapeLeft }

    public static class Screen
    {
        public static int width = 640;
        public static int height = 1136;
        public static ScreenOrientation orientation = ScreenOrientation.Unknown;
    }

    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static string persistentDataPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "unity-stand-in", "persistent")).FullName;
        public static string temporaryCachePath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "unity-stand-in", "cache")).FullName;
        public static bool isEditor;
        public static SystemLanguage systemLanguage = SystemLanguage.English;

        // A device would open the URL; the stand-in prints it.
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier = "stand-in-device-0001";
        public static string deviceModel = "Stand-in Phone";
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("WARNING: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("ERROR: " + message);
        }
    }
}
