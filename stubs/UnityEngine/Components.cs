// Stand-in for the Unity engine: renderers, cameras, particles and animators as plain fields and
// flags (nothing draws or animates), and audio that keeps time but sounds nothing.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width = 1, height = 1;
    }

    public class Material : Object
    {
        public Texture mainTexture = new Texture();
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        public Bounds bounds;
        public Material material = new Material();
        public string sortingLayerName;
        public int sortingOrder;
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Vector2 size;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Both conversions return the point unchanged here, whereas Unity's Camera maps between
        /// screen and world through its projection.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p) { return p; }
        public Vector3 WorldToScreenPoint(Vector3 p) { return p; }
    }

    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            public float duration;
        }
        public MainModule main;
        public float time;
        public bool isPlaying;
        public void Play() { isPlaying = true; time = 0; }
        public void Stop() { isPlaying = false; }
        public void Clear() { }
    }

    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public struct AnimatorStateInfo { }

    public class Animator : Behaviour
    {
        public AnimatorUpdateMode updateMode;
        internal Dictionary<string, bool> Bools = new Dictionary<string, bool>();
        public static int StringToHash(string name) { return name.GetHashCode(); }
        public void SetBool(string name, bool value) { Bools[name] = value; }
        public bool GetBool(string name) { return Bools.TryGetValue(name, out var b) && b; }
        /// <summary>
        /// Triggers are dropped in this stub, whereas Unity's Animator sets the trigger parameter
        /// for its transitions.
        /// </summary>
        public void SetTrigger(string name) { }
        public void SetTrigger(int id) { }
    }

    public class ScriptableObject : Object { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public class AudioClip : Object
    {
        public float length;
        /// <summary>
        /// Every clip reports Loaded, and LoadAudioData does nothing but return true, whereas
        /// Unity's clips can still be loading their data.
        /// </summary>
        public AudioDataLoadState loadState = AudioDataLoadState.Loaded;
        public bool LoadAudioData() { return true; }
    }

    /// <summary>Time runs while playing and stops at the clip's end.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float time;
        bool playing, paused;
        public bool isPlaying { get { return playing && !paused; } }
        public void Play() { playing = true; paused = false; }
        public void Pause() { paused = true; }
        public void UnPause() { paused = false; }
        public void Stop() { playing = paused = false; time = 0; }
        public void PlayOneShot(AudioClip c) { }

        internal void Advance(float dt)
        {
            if (!isPlaying) return;
            time += dt;
            if (clip == null || time < clip.length) return;
            time = clip.length;
            playing = false;
        }
    }

    /// <summary>Opens file:// addresses at once; a missing file sets error.</summary>
    public class WWW : IDisposable
    {
        internal byte[] Data;
        public string error { get; private set; }
        public bool isDone { get { return true; } }

        public WWW(string url)
        {
            try
            {
                Data = File.ReadAllBytes(new Uri(url).LocalPath);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public void Dispose() { }
    }

    public static class WWWAudioExtensions
    {
        // A PCM WAV's length is its data chunk's size over the byte rate in its fmt chunk.
        public static AudioClip GetAudioClip(this WWW www)
        {
            if (www.Data == null) return null;
            var d = www.Data;
            int byteRate = 0;
            for (int i = 12; i + 8 <= d.Length; i += 8 + BitConverter.ToInt32(d, i + 4))
            {
                var id = System.Text.Encoding.ASCII.GetString(d, i, 4);
                if (id == "fmt ") byteRate = BitConverter.ToInt32(d, i + 16);
                if (id == "data" && byteRate > 0) return new AudioClip { length = BitConverter.ToInt32(d, i + 4) / (float)byteRate };
            }
            throw new InvalidDataException("not a PCM WAV file");
        }
    }
}
