// Engine stand-in (UnityEngine): rendering, audio and particle components (physics is in Physics.cs); they keep their values and draw or play nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        // A renderer always has a material in Unity; one is made when none was given.
        Material m_Material;
        Material[] m_Materials;
        public Material material { get => m_Material ??= new Material(); set => m_Material = value; }
        public Material[] materials { get => m_Materials ??= new[] { material }; set => m_Materials = value; }
    }
    public class MeshRenderer : Renderer { }
    public class Camera : Behaviour
    {
        // The first enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }
        public RenderTexture targetTexture { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float[] layerCullDistances { get; set; } = new float[32];
        public int cullingMask { get; set; } = -1;
        public float focalLength { get; set; } = 50f;
        float pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        float pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        float tanHalfFov => Mathf.Sin(fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(fieldOfView * 0.5f * Mathf.Deg2Rad);
        // Perspective projection: x and y in pixels from the bottom left, z the depth in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float k = pixelHeight * 0.5f / (p.z * tanHalfFov);
            return new Vector3(pixelWidth * 0.5f + p.x * k, pixelHeight * 0.5f + p.y * k, p.z);
        }
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float k = tanHalfFov / (pixelHeight * 0.5f);
            Vector3 d = new Vector3((pos.x - pixelWidth * 0.5f) * k, (pos.y - pixelHeight * 0.5f) * k, 1f);
            return new Ray(transform.position, transform.rotation * d);
        }
    }
    public class Light : Behaviour { public Color color { get; set; } = Color.white; }
    public class Canvas : Behaviour { }
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Play sets isPlaying whether or not a clip is set, and only Stop clears it. In Unity,
        /// isPlaying stays false when there is no clip, and it turns false by itself once a
        /// non-looping clip has finished.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        /// <summary>
        /// The body is empty, so nothing is created or heard. Unity instead makes a temporary
        /// object with an AudioSource at the position and destroys it when the clip ends.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) { }
    }
    public class AudioListener : Behaviour { public static float volume { get; set; } = 1f; }
    public class AudioClip : Object { }
    public class ParticleSystem : Component
    {
        // The modules are views onto the system, as in Unity: setting a module's value sets the system's.
        MinMaxGradient m_StartColor = Color.white;
        bool m_EmissionEnabled = true;
        public MainModule main => new MainModule { ps = this };
        public EmissionModule emission => new EmissionModule { ps = this };
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public struct MainModule { internal ParticleSystem ps; public MinMaxGradient startColor { get => ps.m_StartColor; set => ps.m_StartColor = value; } }
        public struct EmissionModule { internal ParticleSystem ps; public bool enabled { get => ps.m_EmissionEnabled; set => ps.m_EmissionEnabled = value; } }
        public struct MinMaxGradient { public Color color; public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color }; }
    }
    public class Material : Object
    {
        // Shader properties by name; color is the main colour, "_Color".
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetVector(string name, Vector4 value) => properties[name] = value;
        public Color GetColor(string name) => properties.TryGetValue(name, out object v) && v is Color c ? c : Color.white;
        public float GetFloat(string name) => properties.TryGetValue(name, out object v) && v is float f ? f : 0f;
    }
    public class Texture : Object { public virtual int width { get; set; } public virtual int height { get; set; } }
    public class Texture2D : Texture { }
    public class RenderTexture : Texture { public void Release() { } }
    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value, float inTangent = 0f, float outTangent = 0f)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }
    // Unity's evaluation: Hermite between neighbouring keys (an infinite tangent holds the left key's value), the end
    // values outside the keys.
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public AnimationCurve(params Keyframe[] keys) { this.keys = (Keyframe[])keys.Clone(); Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time)); }
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            if (time >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
            int i = 1;
            while (keys[i].time < time) i++;
            Keyframe a = keys[i - 1], b = keys[i];
            float dt = b.time - a.time;
            if (dt <= 0f || float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt
                + (3f * t2 - 2f * t3) * b.value + (t3 - t2) * b.inTangent * dt;
        }
    }
    /// <summary>
    /// This always gives default(Color), with all four components zero, whatever the time. Unity
    /// evaluates the gradient's colour and alpha keys, so a new Gradient gives white.
    /// </summary>
    public class Gradient { public Color Evaluate(float time) => default; }
    // The GUI event being handled (set around OnGUI calls).
    public class Event { public static Event current { get; set; } public bool isKey { get; set; } public KeyCode keyCode { get; set; } }
}
