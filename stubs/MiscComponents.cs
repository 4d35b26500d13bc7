// Stand-in for the Unity engine: Camera, Light, renderers, MeshFilter, ParticleSystem, Animation, AnimationCurve, AudioSource and AudioListener.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

        /// <summary>The first enabled camera tagged "MainCamera" or named "Main Camera", else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var root in EngineLoop.roots.ToArray())
                    if (root.activeInHierarchy)
                        foreach (var c in root.GetComponentsInChildren<Camera>())
                        {
                            if (!c.enabled) continue;
                            if (c.tag == "MainCamera" || c.name == "Main Camera") return c;
                            first ??= c;
                        }
                return first;
            }
        }

        /// <summary>Pinhole projection onto the screen (Screen.width x Screen.height); z is the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float h = l.z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), aspect = (float)Screen.width / Screen.height;
            return new Vector3((0.5f + l.x / (h * aspect) * 0.5f) * Screen.width, (0.5f + l.y / h * 0.5f) * Screen.height, l.z);
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial;
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        bool own;

        /// <summary>As in Unity, reading gives this filter its own copy of the shared mesh (or a new empty one).</summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null) { sharedMesh = new Mesh(); own = true; }
                else if (!own) { sharedMesh = new Mesh { name = sharedMesh.name + " Instance", vertices = sharedMesh.vertices }; own = true; }
                return sharedMesh;
            }
            set { sharedMesh = value; own = true; }
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public float duration = 5f;
        public bool loop = true;
        public float startSpeed = 5f;
        public float startLifetime = 5f;
        public Color startColor = Color.white;

        /// <summary>Settings view that writes through to its system, as Unity's module structs do.</summary>
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.duration; set => ps.duration = value; }
        }

        public MainModule main => new MainModule(this);

        // Play and Stop act on the child systems too, as Unity's default withChildren does.
        ParticleSystem[] All(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play(bool withChildren = true) { foreach (var p in All(withChildren)) p.isPlaying = true; }
        public void Stop(bool withChildren = true) { foreach (var p in All(withChildren)) p.isPlaying = false; }
    }

    /// <summary>Legacy animation: remembers which clip plays (no clips exist here, so nothing moves).</summary>
    public class Animation : Behaviour
    {
        string playing;
        public string clipName = "";
        public bool Play() => Play(clipName);
        public bool Play(string name) { playing = name; return true; }
        public void Stop(string name) { if (playing == name) playing = null; }
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>Curve through its keys, linear between them and flat outside.</summary>
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time)); }
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    return b.time > a.time ? a.value + (b.value - a.value) * (t - a.time) / (b.time - a.time) : b.value;
                }
            return keys[keys.Length - 1].value;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public class AudioListener : Behaviour
    {
        /// <summary>No sound is mixed here, so the spectrum is silent.</summary>
        public static float[] GetSpectrumData(int numSamples, int channel, FFTWindow window) => new float[numSamples];
    }
}
