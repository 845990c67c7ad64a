// Stand-in for the Unity engine: MonoBehaviour messages, coroutines, time, input and the frame loop
// that the player (player/) drives one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { Owner = this, Routine = routine, Frame = Engine.FrameCount };
            if (c.Step()) Engine.Coroutines.Add(c);
            return c;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal int Frame;
        internal float Until;

        // Runs to the next yield; false when the routine has ended or thrown.
        internal bool Step()
        {
            try
            {
                if (!Routine.MoveNext()) return false;
                // Only WaitForSeconds delays a routine here. Anything else yielded, a nested
                // Coroutine included, resumes it the next frame, whereas Unity waits for a yielded
                // coroutine to finish.
                Until = Routine.Current is WaitForSeconds w ? Time.time + w.Seconds : 0;
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public static class Time
    {
        internal static double Now, Real;
        public const float Step = 1f / 60f;
        public static float timeScale = 1;
        public static float time { get { return (float)Now; } }
        /// <summary>
        /// A fixed 1/60 s scaled by timeScale, whereas Unity's deltaTime follows the real length of
        /// each frame.
        /// </summary>
        public static float deltaTime { get { return Step * timeScale; } }
        public static float realtimeSinceStartup { get { return (float)Real; } }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 here; Unity reports the actual screen or window width.
        /// </summary>
        public static int width = 1280;
    }

    /// <summary>The host's loop: one call of Frame is one frame of 1/60 s.</summary>
    public static class Engine
    {
        internal static int FrameCount;
        internal static List<Coroutine> Coroutines = new List<Coroutine>();
        internal static List<Object> ToDestroy = new List<Object>();
        static Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Every live object of the loaded scenes, parents before children.</summary>
        public static IEnumerable<GameObject> All()
        {
            return SceneManager.Loaded.ToList().SelectMany(s => s.roots.ToList()).SelectMany(g => Tree(g));
        }

        static IEnumerable<GameObject> Tree(GameObject g)
        {
            yield return g;
            foreach (var c in g.transform.children.ToList())
                foreach (var x in Tree(c.gameObject)) yield return x;
        }

        /// <summary>The live objects of the loaded scenes that are active in the hierarchy.</summary>
        public static IEnumerable<GameObject> Objects() { return All().Where(g => g.activeInHierarchy); }

        // A Start or Update declared in a base class counts, private or not, as with the engine.
        static void Send(Object target, string message)
        {
            var key = (target.GetType(), message);
            if (!Messages.TryGetValue(key, out var m))
            {
                for (var t = target.GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[key] = m;
            }
            try
            {
                m?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        /// <summary>Runs one frame; the host's pointer and UI events, if any, come after Start and before Update.</summary>
        public static void Frame(Action events = null)
        {
            FrameCount++;
            SceneManager.Process();
            var behaviours = Objects().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            foreach (var b in behaviours.Where(x => !x.started && x.isActiveAndEnabled))
            {
                b.started = true;
                Send(b, "Start");
            }
            events?.Invoke();
            foreach (var b in behaviours.Where(x => x.started && !x.destroyed && x.isActiveAndEnabled))
                Send(b, "Update");
            foreach (var c in Coroutines.ToList())
            {
                if (c.Owner.destroyed || !c.Owner.gameObject.activeInHierarchy)
                    Coroutines.Remove(c);
                else if (c.Frame < FrameCount && Time.time >= c.Until)
                {
                    c.Frame = FrameCount;
                    if (!c.Step()) Coroutines.Remove(c);
                }
            }
            foreach (var a in Objects().SelectMany(g => g.components.OfType<AudioSource>()).ToList())
                a.Advance(Time.Step);
            DestroyNow();
            Input.Down.Clear();
            Time.Now += Time.deltaTime;
            Time.Real += Time.Step;
        }

        internal static void DestroyNow()
        {
            foreach (var o in ToDestroy.ToList())
                DestroyObject(o);
            ToDestroy.Clear();
        }

        internal static void DestroyObject(Object o)
        {
            if (o.destroyed) return;
            if (o is Transform t) o = t.gameObject;
            if (o is GameObject g)
            {
                if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
                else g.scene?.roots.Remove(g);
                foreach (var x in Tree(g).ToList())
                {
                    foreach (var c in x.components)
                    {
                        if (c is MonoBehaviour) Send(c, "OnDestroy");
                        c.destroyed = true;
                    }
                    x.destroyed = true;
                }
            }
            else if (o is Component c)
            {
                c.gameObject.components.Remove(c);
                if (c is MonoBehaviour) Send(c, "OnDestroy");
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        /// <summary>Takes an object out of its scene to serve as a prefab for Instantiate.</summary>
        public static T Prefab<T>(T o) where T : Object
        {
            var g = o is Component c ? c.gameObject : (GameObject)(Object)o;
            g.scene?.roots.Remove(g);
            g.scene = null;
            return o;
        }

        /// <summary>Clears every scene, coroutine and clock, as at a fresh start.</summary>
        public static void Reset()
        {
            SceneManager.Reset();
            Coroutines.Clear();
            ToDestroy.Clear();
            Input.Down.Clear();
            Input.Held.Clear();
            Time.Now = Time.Real = 0;
            Time.timeScale = 1;
        }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, Home, End,
        RightShift, LeftShift, RightControl, LeftControl,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    /// <summary>Keys that the player puts down or holds; there is no touch.</summary>
    public static class Input
    {
        /// <summary>Keys that went down this frame, and keys the host holds past that frame.</summary>
        public static HashSet<KeyCode> Down = new HashSet<KeyCode>(), Held = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) { return Down.Contains(key); }
        public static bool GetKeyDown(string name) { return Enum.TryParse(name, true, out KeyCode key) && Down.Contains(key); }
        public static bool GetKey(KeyCode key) { return Down.Contains(key) || Held.Contains(key); }
        public static bool anyKeyDown { get { return Down.Count > 0; } }
        public static bool touchSupported { get { return false; } }
        public static Touch[] touches { get { return new Touch[0]; } }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            // Exceptions print as type and message only, without Unity's stack trace, and LogError
            // prints the same as Log.
            Console.WriteLine(message is Exception e ? e.GetType().Name + ": " + e.Message : message);
        }
        public static void LogError(object message) { Log(message); }
    }

    public static class Application
    {
        /// <summary>
        /// The working directory here, not Unity's per-application data folder.
        /// </summary>
        public static string persistentDataPath { get { return System.IO.Directory.GetCurrentDirectory(); } }
        /// <summary>
        /// Prints the address instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
    }
}
