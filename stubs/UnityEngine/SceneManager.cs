// Stand-in for the Unity engine: scenes are a name and a builder that the player registers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation
    {
        public bool allowSceneActivation = true;
        public bool isDone { get; internal set; }
        internal Action Run;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public class Scene
    {
        public string name { get; internal set; }
        internal List<GameObject> roots = new List<GameObject>();
        public GameObject[] GetRootGameObjects() { return roots.ToArray(); }
    }

    public static class SceneManager
    {
        static Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        static List<AsyncOperation> Pending = new List<AsyncOperation>();
        internal static List<Scene> Loaded = new List<Scene>();
        static Scene Active, Building;

        /// <summary>Where new objects go: the scene being built, else the active one.</summary>
        internal static Scene Target { get { return Building ?? Active; } }

        public static void Register(string name, Action builder) { Builders[name] = builder; }

        public static void LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single) { LoadSceneAsync(name, mode); }

        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
        {
            return Queue(() =>
            {
                if (mode == LoadSceneMode.Single)
                    foreach (var s in Loaded.ToList()) Unload(s);
                var scene = new Scene { name = name };
                Loaded.Add(scene);
                if (mode == LoadSceneMode.Single || Active == null) Active = scene;
                Building = scene;
                // For a name that was never registered, the indexer throws KeyNotFoundException
                // once the load runs; Unity reports a scene that is not in the build instead.
                try { Builders[name](); }
                finally { Building = null; }
            });
        }

        public static AsyncOperation UnloadSceneAsync(string name)
        {
            // The stub unloads even the last loaded scene and leaves Active null; Unity refuses to
            // unload the last scene.
            return Queue(() => Unload(GetSceneByName(name)));
        }

        static AsyncOperation Queue(Action run)
        {
            var op = new AsyncOperation { Run = run };
            Pending.Add(op);
            return op;
        }

        static void Unload(Scene s)
        {
            if (s == null) return;
            foreach (var g in s.roots.ToList()) Engine.DestroyObject(g);
            Loaded.Remove(s);
            if (Active == s) Active = Loaded.FirstOrDefault();
        }

        // Loads run in order at the start of a frame, once their activation is allowed.
        internal static void Process()
        {
            while (Pending.Count > 0 && Pending[0].allowSceneActivation)
            {
                var op = Pending[0];
                Pending.RemoveAt(0);
                op.Run();
                op.isDone = true;
            }
        }

        public static void SetActiveScene(Scene s) { if (s != null) Active = s; }
        public static Scene GetActiveScene() { return Active; }
        public static Scene GetSceneByName(string name) { return Loaded.FirstOrDefault(s => s.name == name); }

        internal static void Reset()
        {
            foreach (var s in Loaded.ToList()) Unload(s);
            Pending.Clear();
            Active = null;
        }
    }
}
