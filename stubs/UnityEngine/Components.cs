// Engine stand-in (UnityEngine): physics, rendering, audio and particle components; they keep their values and draw or play nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyConstraints { None = 0, FreezePositionY = 4, FreezeRotation = 112, FreezeAll = 126 }
    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; }
        public float mass { get; set; }
        public bool isKinematic { get; set; }
        public float maxAngularVelocity { get; set; }
        public Vector3 centerOfMass { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { }
        public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { }
        public void MoveRotation(Quaternion rot) { }
    }
    public class Collider : Component { public bool enabled { get; set; } }
    public class BoxCollider : Collider { }
    public class MeshCollider : Collider { }
    public class Renderer : Component
    {
        public bool enabled { get; set; }
        public Material material { get; set; }
        public Material[] materials { get; set; }
    }
    public class MeshRenderer : Renderer { }
    public class Camera : Behaviour
    {
        public static Camera main => null;
        public RenderTexture targetTexture { get; set; }
        public float fieldOfView { get; set; }
        public float[] layerCullDistances { get; set; }
        public int cullingMask { get; set; }
        public float focalLength { get; set; }
        public Vector3 WorldToScreenPoint(Vector3 position) => default;
        public Ray ScreenPointToRay(Vector3 pos) => default;
    }
    public class Light : Behaviour { public Color color { get; set; } }
    public class Canvas : Behaviour { }
    public class AudioSource : Behaviour
    {
        public float volume { get; set; }
        public float pitch { get; set; }
        public void Play() { }
        public void Stop() { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) { }
    }
    public class AudioListener : Behaviour { public static float volume { get; set; } }
    public class AudioClip : Object { }
    public class ParticleSystem : Component
    {
        public MainModule main => default;
        public EmissionModule emission => default;
        public void Play() { }
        public void Stop() { }
        public struct MainModule { public MinMaxGradient startColor { get; set; } }
        public struct EmissionModule { public bool enabled { get; set; } }
        public struct MinMaxGradient { public static implicit operator MinMaxGradient(Color color) => default; }
    }
    public class Material : Object
    {
        public Color color { get; set; }
        public void SetColor(string name, Color value) { }
        public void SetFloat(string name, float value) { }
        public void SetVector(string name, Vector4 value) { }
    }
    public class PhysicsMaterial : Object { public float dynamicFriction { get; set; } public float bounciness { get; set; } }
    public class Texture : Object { public virtual int width { get; set; } public virtual int height { get; set; } }
    public class Texture2D : Texture { }
    public class RenderTexture : Texture { public void Release() { } }
    public struct ContactPoint { public Vector3 point => default; public Vector3 normal => default; }
    public class Collision
    {
        public GameObject gameObject => null;
        public Transform transform => null;
        public Collider collider => null;
        public ContactPoint[] contacts => null;
        public Vector3 relativeVelocity => default;
    }
    public class AnimationCurve { public float Evaluate(float time) => 0f; }
    public class Gradient { public Color Evaluate(float time) => default; }
    public class Event { public static Event current => null; public bool isKey => false; public KeyCode keyCode { get; set; } }
}
