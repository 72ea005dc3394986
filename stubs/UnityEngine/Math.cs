// Engine stand-in (UnityEngine): vectors, quaternions, colours, Mathf, Random and LayerMask.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // ---- value types
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default; public static Vector3 up => default; public static Vector3 down => default;
        public static Vector3 forward => default; public static Vector3 back => default; public static Vector3 right => default;
        public Vector3 normalized => default; public float magnitude => 0f; public float sqrMagnitude => 0f;
        public static float Dot(Vector3 a, Vector3 b) => 0f;
        public static Vector3 Cross(Vector3 a, Vector3 b) => default;
        public static float Distance(Vector3 a, Vector3 b) => 0f;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => default;
        public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) => default;
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) => default;
        public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis) => 0f;
        public static Vector3 operator +(Vector3 a, Vector3 b) => default;
        public static Vector3 operator -(Vector3 a, Vector3 b) => default;
        public static Vector3 operator -(Vector3 a) => default;
        public static Vector3 operator *(Vector3 a, float d) => default;
        public static Vector3 operator *(float d, Vector3 a) => default;
        public static Vector3 operator /(Vector3 a, float d) => default;
        public static bool operator ==(Vector3 a, Vector3 b) => false;
        public static bool operator !=(Vector3 a, Vector3 b) => false;
    }
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => default;
    }
    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public Vector3 eulerAngles { get => default; set { } }
        public static Quaternion identity => default;
        public Quaternion normalized => default;
        public static Quaternion Euler(float x, float y, float z) => default;
        public static float Angle(Quaternion a, Quaternion b) => 0f;
        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection) => default;
        public static Quaternion Inverse(Quaternion rotation) => default;
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => default;
        public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t) => default;
        public static Quaternion operator *(Quaternion a, Quaternion b) => default;
    }
    public struct Color
    {
        public float a;
        public Color(float r, float g, float b, float a = 1f) { this.a = a; }
        public static Color white => default; public static Color yellow => default; public static Color green => default;
        public static Color red => default; public static Color cyan => default; public static Color blue => default;
        public static Color grey => default; public static Color black => default;
        public static bool operator ==(Color a, Color b) => false;
        public static bool operator !=(Color a, Color b) => false;
        public static Color operator *(Color a, float b) => default;
        public static implicit operator Color(Color32 c) => default;
    }
    public struct Color32 { public Color32(byte r, byte g, byte b, byte a) { } }
    public struct LayerMask
    {
        public static int GetMask(params string[] layerNames) => 0;
        public static implicit operator int(LayerMask mask) => 0;
        public static implicit operator LayerMask(int intVal) => default;
    }
    public struct RaycastHit { public float distance => 0f; public Vector3 point => default; public Vector3 normal => default; public Transform transform => null; public Collider collider => null; }
    public struct Resolution { public int width => 0; public int height => 0; public RefreshRate refreshRateRatio => default; }
    public struct RefreshRate { public double value => 0; }
    public struct Vector4 { public static implicit operator Vector4(Vector3 v) => default; }
    public struct Ray { }
    public static class Mathf
    {
        public const float Rad2Deg = 57.29578f; public const float Deg2Rad = 0.017453292f;
        public static float Clamp(float value, float min, float max) => 0f;
        public static int Clamp(int value, int min, int max) => 0;
        public static float Abs(float f) => 0f;
        public static int Abs(int value) => 0;
        public static float Sqrt(float f) => 0f;
        public static float Pow(float f, float p) => 0f;
        public static float Max(float a, float b) => 0f;
        public static float Min(float a, float b) => 0f;
        public static int Min(int a, int b) => 0;
        public static float Sin(float f) => 0f;
        public static float Cos(float f) => 0f;
        public static float Round(float f) => 0f;
        public static float Atan2(float y, float x) => 0f;
    }
    public static class Random { public static float Range(float minInclusive, float maxInclusive) => 0f; }
}
