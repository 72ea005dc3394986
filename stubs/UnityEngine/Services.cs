// Engine stand-in (UnityEngine): Time, Debug, Input, KeyCode, Physics, Screen, Application, Cursor, QualitySettings; the frame loop comes here too.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{

    public enum KeyCode
    {
        None, A, D, Q, S, V, W, Space, Return, Escape, LeftShift, LeftControl, LeftAlt,
        LeftArrow, RightArrow, UpArrow, DownArrow, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7
    }
    public enum ForceMode { Force, Acceleration, Impulse }

    // ---- static services
    public static class Time
    {
        public static float deltaTime => 0f;
        public static float time => 0f;
        public static float fixedDeltaTime { get; set; }
    }
    public static class Debug
    {
        public static void Log(object message) { }
        public static void LogError(object message) { }
        public static void LogWarning(object message) { }
        public static void LogFormat(string format, params object[] args) { }
    }
    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(string name) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetButtonDown(string buttonName) => false;
        public static bool GetButton(string buttonName) => false;
        public static float GetAxis(string axisName) => 0f;
        public static float GetAxisRaw(string axisName) => 0f;
        public static bool GetMouseButtonDown(int button) => false;
        public static Vector3 mousePosition => default;
    }
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5) { hitInfo = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -5) => false;
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5) { hitInfo = default; return false; }
    }
    public static class Screen
    {
        public static Resolution currentResolution => default;
        public static Resolution[] resolutions => null;
        public static int width => 0;
        public static int height => 0;
        public static void SetResolution(int width, int height, bool fullscreen) { }
    }
    public static class Application
    {
        public static int targetFrameRate { get; set; }
        public static string persistentDataPath => null;
        public static void Quit() { }
    }
    public static class Cursor { public static bool visible { get; set; } }
    public static class QualitySettings { public static int globalTextureMipmapLimit { get; set; } public static int vSyncCount { get; set; } }
}
namespace UnityEngine.SceneManagement { class _A { } }
namespace UnityEngine.UIElements { class _A { } }
namespace UnityEngine.InputSystem { class _A { } }
