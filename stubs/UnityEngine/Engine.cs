// A plain stand-in for the Unity engine: the frame loop, coroutines, time, input, random numbers and
// the other statics that the scripts in src/ call. Engine is the host's side of it.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static List<Transform> roots = new List<Transform>();
        internal static List<GameObject> doomed = new List<GameObject>();
        static List<Routine> routines = new List<Routine>();

        class Routine
        {
            public IEnumerator body;
            public int frame;
            public float until;
        }

        // A fresh, empty scene at time 0, with Random seeded and frames of frameTime seconds, by
        // default one fixed step.
        public static void Reset(int seed, float? frameTime = null)
        {
            roots.Clear();
            doomed.Clear();
            routines.Clear();
            Physics2D.touching.Clear();
            Input.held.Clear();
            Time.frame = 0;
            Time.frameTime = frameTime ?? Time.fixedDeltaTime;
            Time.step = -1;
            Microphone.End(null);
            Random.InitState(seed);
        }

        // One frame with these keys held. Fixed steps first catch up with the frame's time: one a frame
        // when frames last a fixed step, none in some frames when they are shorter.
        public static void Step(params KeyCode[] keys)
        {
            Input.down = new HashSet<KeyCode>(keys.Except(Input.held));
            Input.held = new HashSet<KeyCode>(keys);
            while ((Time.step + 1) * Time.fixedDeltaTime <= Time.time + 1e-4f)
            {
                Time.step++;
                foreach (MonoBehaviour b in Started())
                    Call(b, "FixedUpdate");
                Physics2D.Step();
            }
            foreach (MonoBehaviour b in Started())
                Call(b, "Update");
            foreach (Routine r in routines.ToList())
                if (r.frame < Time.frame && Time.time >= r.until && !(r.body.Current is AsyncOperation op && !op.isDone) && !Advance(r))
                    routines.Remove(r);
            foreach (GameObject g in doomed)
            {
                g.transform.Siblings.Remove(g.transform);
                Destroyed(g.transform);
            }
            doomed.Clear();
            Time.frame++;
        }

        static void Destroyed(Transform t)
        {
            Send(t.gameObject, "OnDestroy");
            foreach (Transform child in t.children)
                Destroyed(child);
        }

        // The active objects of the scene: an inactive one hides its children too.
        public static List<GameObject> Active()
        {
            var found = new List<GameObject>();
            foreach (Transform t in roots)
                Walk(t, found);
            return found;
        }

        static void Walk(Transform t, List<GameObject> found)
        {
            if (!t.gameObject.active)
                return;
            found.Add(t.gameObject);
            foreach (Transform child in t.children)
                Walk(child, found);
        }

        // The active scripts, after Start has run on each that had not started, new ones included.
        static List<MonoBehaviour> Started()
        {
            while (true)
            {
                List<MonoBehaviour> all = Active().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
                List<MonoBehaviour> fresh = all.Where(b => !b.started).ToList();
                if (fresh.Count == 0)
                    return all;
                foreach (MonoBehaviour b in fresh)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
        }

        // Calls the method of that name, private ones too, on each script of the object.
        internal static void Send(GameObject g, string name, params object[] args)
        {
            foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList())
                Call(b, name, args);
        }

        // A method that returns IEnumerator runs as a coroutine, at once up to its first yield.
        static void Call(MonoBehaviour b, string name, params object[] args)
        {
            MethodInfo m = b.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null) is IEnumerator body)
            {
                var r = new Routine { body = body };
                if (Advance(r))
                    routines.Add(r);
            }
        }

        static bool Advance(Routine r)
        {
            if (!r.body.MoveNext())
                return false;
            r.frame = Time.frame;
            r.until = r.body.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
            return true;
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation
    {
        public bool isDone = true;
    }

    public static class Time
    {
        internal static int frame, step;
        internal static float frameTime;
        public static float fixedDeltaTime => 0.02f;
        public static float time => frame * frameTime;
        // When the latest fixed step began.
        public static float fixedTime => step * fixedDeltaTime;
    }

    public enum KeyCode { UpArrow, DownArrow, LeftArrow, RightArrow, W, A, D, E }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => held.Contains(key);
        // True in the first frame that the key is held.
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public static class Random
    {
        static System.Random generator = new System.Random();
        public static void InitState(int seed) => generator = new System.Random(seed);
        // The upper bound is left out.
        public static int Range(int min, int max) => generator.Next(min, max);
        public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);
    }

    public static class Mathf
    {
        public static float Log(float f, float p) => (float)System.Math.Log(f, p);
        public static float Max(float a, float b) => System.Math.Max(a, b);
        public static float Clamp(float value, float min, float max) => System.Math.Clamp(value, min, max);
    }

    // Log writes to standard error, the engine's log; there is no renderer, so DrawLine draws nothing.
    public static class Debug
    {
        public static void Log(object message) => System.Console.Error.WriteLine(message);
        public static void DrawLine(Vector3 start, Vector3 end) { }
    }

    public struct LayerMask
    {
        static List<string> names = new List<string> { "Default" };

        // A name not yet known gets the next free number.
        public static int NameToLayer(string layerName)
        {
            if (!names.Contains(layerName))
                names.Add(layerName);
            return names.IndexOf(layerName);
        }
    }
}
