// Stand-in of the Unity engine (not Unity's code): assets, sound, animation, particles and
// cameras. Nothing is rendered or heard: each keeps the state the scripts set, for the host to
// read back.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class AudioClip : Object { }
    public class Mesh : Object { }
    public class Material : Object { }
    public class Font : Object { }
    public class Texture : Object { }
    public class Texture2D : Texture {
        public int width { get; }
        public int height { get; }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class AudioSource : Behaviour {
        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1;
        public float volume { get; set; } = 1;
        public bool loop { get; set; }
        float playsAt = float.PositiveInfinity;
        /// <summary>Clips played by PlayOneShot, with their volume.</summary>
        [NonSerialized] public readonly List<(AudioClip clip, float volume)> oneShots = new List<(AudioClip, float)>();

        /// <summary>
        /// isPlaying stays true from the start time until Stop, whatever the clip, whereas Unity
        /// turns it false once a non-looping clip has played out.
        /// </summary>
        public bool isPlaying => enabled && Time.unscaledTime >= playsAt;
        public void Play() => PlayDelayed(0);
        public void PlayDelayed(float delay) { if (enabled) playsAt = Time.unscaledTime + delay; }
        public void Stop() => playsAt = float.PositiveInfinity;
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (enabled) oneShots.Add((clip, volumeScale)); }
    }

    public class Animator : Behaviour {
        [NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        // A trigger reads back as true through GetBool, as in Unity.
        public void SetTrigger(string name) => parameters[name] = true;
        /// <summary>
        /// A trigger stays true here once set, whereas Unity resets it when a transition uses it.
        /// </summary>
        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && (bool)v;
        public float GetFloat(string name) => parameters.TryGetValue(name, out object v) ? (float)v : 0;
    }

    public class ParticleSystem : Component {
        float rate = 10;
        bool emitting = true;
        Color color = Color.white;
        public EmissionModule emission => new EmissionModule(this);
        public MainModule main => new MainModule(this);

        public struct EmissionModule {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem s) { system = s; }
            public bool enabled { get => system.emitting; set => system.emitting = value; }
            public float rateOverTime { get => system.rate; set => system.rate = value; }
        }
        public struct MainModule {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem s) { system = s; }
            public Color startColor { get => system.color; set => system.color = value; }
        }
    }

    public class Renderer : Component {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
    }

    public class MeshFilter : Component {
        public Mesh mesh { get; set; }
    }

    public class Camera : Behaviour {
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000;
        bool customProjection;
        Matrix4x4 projection;
        public Matrix4x4 projectionMatrix {
            get => customProjection ? projection : Matrix4x4.Perspective(fieldOfView, rect.width * Screen.width / (rect.height * Screen.height), nearClipPlane, farClipPlane);
            set { projection = value; customProjection = true; }
        }
        public void ResetProjectionMatrix() => customProjection = false;
        // The view matrix always follows the transform here, so there is nothing to reset.
        public void ResetWorldToCameraMatrix() { }
    }

    public static class GL {
        public static bool invertCulling { get; set; }
    }

    public static class RenderSettings {
        public static Material skybox { get; set; }
    }

    public class GUIText : Behaviour {
        public string text { get; set; }
    }

    public class CanvasRenderer : Component {
        Color color = Color.white;
        public void SetColor(Color c) => color = c;
        public Color GetColor() => color;
    }
}
