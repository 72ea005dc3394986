// Engine stand-in (UnityEngine): Time, Debug, Input, KeyCode, Screen, Application, Cursor, QualitySettings; the frame loop is Engine in Core.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    // Unity's names and numbers (saved key bindings are parsed by name).
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote, Hash, Dollar, Percent, Ampersand, Quote, LeftParen, RightParen, Asterisk, Plus, Comma, Minus, Period, Slash,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon, Less, Equals, Greater, Question, At,
        LeftBracket = 91, Backslash, RightBracket, Caret, Underscore, BackQuote,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket = 123, Pipe, RightCurlyBracket, Tilde, Delete,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightMeta = 309, RightCommand = 309, RightApple = 309, LeftMeta = 310, LeftCommand = 310, LeftApple = 310,
        LeftWindows = 311, RightWindows = 312, AltGr = 313, Help = 315, Print, SysReq, Break, Menu,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6,
        JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13,
        JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19,
        Joystick1Button0 = 350, Joystick1Button1, Joystick1Button2, Joystick1Button3, Joystick1Button4, Joystick1Button5, Joystick1Button6, Joystick1Button7, Joystick1Button8, Joystick1Button9, Joystick1Button10, Joystick1Button11, Joystick1Button12, Joystick1Button13, Joystick1Button14, Joystick1Button15, Joystick1Button16, Joystick1Button17, Joystick1Button18, Joystick1Button19,
        Joystick2Button0 = 370, Joystick2Button1, Joystick2Button2, Joystick2Button3, Joystick2Button4, Joystick2Button5, Joystick2Button6, Joystick2Button7, Joystick2Button8, Joystick2Button9, Joystick2Button10, Joystick2Button11, Joystick2Button12, Joystick2Button13, Joystick2Button14, Joystick2Button15, Joystick2Button16, Joystick2Button17, Joystick2Button18, Joystick2Button19,
        Joystick3Button0 = 390, Joystick3Button1, Joystick3Button2, Joystick3Button3, Joystick3Button4, Joystick3Button5, Joystick3Button6, Joystick3Button7, Joystick3Button8, Joystick3Button9, Joystick3Button10, Joystick3Button11, Joystick3Button12, Joystick3Button13, Joystick3Button14, Joystick3Button15, Joystick3Button16, Joystick3Button17, Joystick3Button18, Joystick3Button19,
        Joystick4Button0 = 410, Joystick4Button1, Joystick4Button2, Joystick4Button3, Joystick4Button4, Joystick4Button5, Joystick4Button6, Joystick4Button7, Joystick4Button8, Joystick4Button9, Joystick4Button10, Joystick4Button11, Joystick4Button12, Joystick4Button13, Joystick4Button14, Joystick4Button15, Joystick4Button16, Joystick4Button17, Joystick4Button18, Joystick4Button19,
        Joystick5Button0 = 430, Joystick5Button1, Joystick5Button2, Joystick5Button3, Joystick5Button4, Joystick5Button5, Joystick5Button6, Joystick5Button7, Joystick5Button8, Joystick5Button9, Joystick5Button10, Joystick5Button11, Joystick5Button12, Joystick5Button13, Joystick5Button14, Joystick5Button15, Joystick5Button16, Joystick5Button17, Joystick5Button18, Joystick5Button19,
        Joystick6Button0 = 450, Joystick6Button1, Joystick6Button2, Joystick6Button3, Joystick6Button4, Joystick6Button5, Joystick6Button6, Joystick6Button7, Joystick6Button8, Joystick6Button9, Joystick6Button10, Joystick6Button11, Joystick6Button12, Joystick6Button13, Joystick6Button14, Joystick6Button15, Joystick6Button16, Joystick6Button17, Joystick6Button18, Joystick6Button19,
        Joystick7Button0 = 470, Joystick7Button1, Joystick7Button2, Joystick7Button3, Joystick7Button4, Joystick7Button5, Joystick7Button6, Joystick7Button7, Joystick7Button8, Joystick7Button9, Joystick7Button10, Joystick7Button11, Joystick7Button12, Joystick7Button13, Joystick7Button14, Joystick7Button15, Joystick7Button16, Joystick7Button17, Joystick7Button18, Joystick7Button19,
        Joystick8Button0 = 490, Joystick8Button1, Joystick8Button2, Joystick8Button3, Joystick8Button4, Joystick8Button5, Joystick8Button6, Joystick8Button7, Joystick8Button8, Joystick8Button9, Joystick8Button10, Joystick8Button11, Joystick8Button12, Joystick8Button13, Joystick8Button14, Joystick8Button15, Joystick8Button16, Joystick8Button17, Joystick8Button18, Joystick8Button19
    }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    // ---- static services
    // Set by Engine.Frame; inside FixedUpdate time is the fixed time and deltaTime is fixedDeltaTime.
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        // The sum of the frame times given to Engine.Frame, unscaled.
        public static float realtimeSinceStartup { get; internal set; }
    }
    // One line each to standard output; warnings and errors carry a prefix.
    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Write(exception, LogType.Exception);
        public static void LogFormat(string format, params object[] args) => Write(string.Format(format, args), LogType.Log);
        static void Write(object message, LogType type)
        {
            string text = message is null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.Report(text, type);
        }
    }
    // Reads a state that the host sets between frames.
    public static class Input
    {
        // Unity's Input Manager table (the project settings): virtual button or axis name to its keys. An axis is +1
        // while a positive key is held, -1 for a negative one, plus the value given by SetAxis (mouse, joystick).
        // Submit and the mouse axes are Unity's defaults (Submit without Space, which typing would press); the
        // project's own entries follow the callers: Escape and Return are its menu keys (KeyCodeToString), F3/F4
        // its chat hints; EnterRecon's key is not named anywhere (R is free among the default bindings).
        public static readonly Dictionary<string, (KeyCode[] positive, KeyCode[] negative)> axes = new Dictionary<string, (KeyCode[], KeyCode[])>
        {
            ["Submit"] = (new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.JoystickButton0 }, new KeyCode[0]),
            ["ChatEnable"] = (new[] { KeyCode.Return }, new KeyCode[0]),
            ["ExitRecon"] = (new[] { KeyCode.Escape }, new KeyCode[0]),
            ["EnterRecon"] = (new[] { KeyCode.R }, new KeyCode[0]),
            ["ShowControls"] = (new[] { KeyCode.F3 }, new KeyCode[0]),
            ["ShowOptions"] = (new[] { KeyCode.F4 }, new KeyCode[0]),
            ["Mouse X"] = (new KeyCode[0], new KeyCode[0]),
            ["Mouse Y"] = (new KeyCode[0], new KeyCode[0]),
            ["MovementJS"] = (new KeyCode[0], new KeyCode[0]),
            ["TurningJS"] = (new KeyCode[0], new KeyCode[0]),
            ["AimingJSHoriz"] = (new KeyCode[0], new KeyCode[0]),
            ["AimingJSVert"] = (new KeyCode[0], new KeyCode[0]),
        };
        static readonly Dictionary<string, float> axisValues = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> nextDown = new HashSet<KeyCode>(), nextUp = new HashSet<KeyCode>();

        /// <summary>
        /// Unity's Input.mousePosition is read-only; here the host sets it.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        // Down and Up edges show during the next Engine.Frame.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed ? held.Add(key) : held.Remove(key)) (pressed ? nextDown : nextUp).Add(key);
        }
        public static void SetAxis(string axisName, float value) => axisValues[axisName] = value;
        internal static void NextFrame()
        {
            down.Clear(); down.UnionWith(nextDown); nextDown.Clear();
            up.Clear(); up.UnionWith(nextUp); nextUp.Clear();
        }
        // Keyboard keys that went down this frame (mouse and joystick buttons make no key event).
        internal static List<KeyCode> KeysDown() => new List<KeyCode>(down).FindAll(k => k < KeyCode.Mouse0);
        internal static void Clear()
        {
            held.Clear(); down.Clear(); up.Clear(); nextDown.Clear(); nextUp.Clear(); axisValues.Clear();
            mousePosition = default;
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetKey(string name) => GetKey(KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static bool GetButton(string buttonName) => Button(buttonName, held);
        public static bool GetButtonDown(string buttonName) => Button(buttonName, down);
        public static bool GetButtonUp(string buttonName) => Button(buttonName, up);
        // No smoothing: GetAxis gives the raw value.
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        public static float GetAxisRaw(string axisName)
        {
            if (!axes.TryGetValue(axisName, out var a)) throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            axisValues.TryGetValue(axisName, out float v);
            if (Any(a.positive, held)) v += 1f;
            if (Any(a.negative, held)) v -= 1f;
            return v;
        }
        static bool Button(string name, HashSet<KeyCode> state)
        {
            if (!axes.TryGetValue(name, out var a)) throw new ArgumentException("Input Button " + name + " is not setup.");
            return Any(a.positive, state) || Any(a.negative, state);
        }
        static bool Any(KeyCode[] keys, HashSet<KeyCode> state)
        {
            foreach (KeyCode k in keys) if (state.Contains(k)) return true;
            return false;
        }
        // Unity's key names: "a", "1", "[1]", "page down", "left shift", "up", "enter", "joystick button 0", "mouse 0" ...
        static KeyCode KeyFromName(string name)
        {
            string n = name.ToLowerInvariant();
            switch (n)
            {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "enter": return KeyCode.KeypadEnter;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left cmd": return KeyCode.LeftCommand;
                case "right cmd": return KeyCode.RightCommand;
            }
            if (n.Length == 1 && char.IsDigit(n[0])) return KeyCode.Alpha0 + (n[0] - '0');
            if (n.Length == 3 && n[0] == '[' && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
            // Other names are matched case-insensitively against KeyCode members with spaces
            // dropped, so "page down", "left shift", "mouse 0" and "joystick button 0" resolve.
            // Keypad symbol names such as "[+]" or "[equals]" match no member and throw, though
            // Unity accepts them.
            if (!char.IsDigit(n[0]) && Enum.TryParse(n.Replace(" ", ""), true, out KeyCode k)) return k;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }
    // Plain values; the host may set the display's resolutions.
    public static class Screen
    {
        public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };
        // The display's modes; GetResolutions lists those at the current refresh rate.
        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } },
            new Resolution { width = 1600, height = 900, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } },
            currentResolution,
            new Resolution { width = 1920, height = 1080, refreshRateRatio = new RefreshRate { numerator = 144, denominator = 1 } },
        };
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // Width, height and fullScreen change at once here, and currentResolution stays as it
            // was; Unity carries out a resolution switch only when the current frame has finished.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }
    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        static string dataPath = Path.Combine(Environment.CurrentDirectory, "persistent");
        // A folder the host sets; it is made when first asked for, as Unity guarantees it exists.
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(dataPath); return dataPath; }
            // This setter has no Unity counterpart, where persistentDataPath is read-only.
            set => dataPath = value;
        }
        // The player stops after the frame (see Engine.quitRequested).
        public static void Quit() => Engine.quitRequested = true;
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// The stack trace argument is always an empty string here, while Unity passes the
        /// message's stack trace to logMessageReceived.
        /// </summary>
        internal static void Report(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);
    }
    public static class Cursor { public static bool visible { get; set; } = true; }
    public static class QualitySettings { public static int globalTextureMipmapLimit { get; set; } public static int vSyncCount { get; set; } = 1; }
}
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        /// <summary>
        /// Every Scene value acts alike here: GetActiveScene gives default, and GetRootGameObjects
        /// lists all parentless objects in Engine.objects, so there is one scene in effect. Unity
        /// throws from GetRootGameObjects on a default, invalid Scene.
        /// </summary>
        public GameObject[] GetRootGameObjects() => UnityEngine.Engine.objects.FindAll(g => g.transform.parent is null).ToArray();
    }
    public static class SceneManager { public static Scene GetActiveScene() => default; }
}
namespace UnityEngine.UIElements { class _A { } }
namespace UnityEngine.InputSystem { class _A { } }
