// Engine stand-in (UnityEngine): object model, hierarchy, components, MonoBehaviour lifecycle, coroutines and the frame loop (Engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // ---- attributes
    public class SerializeField : Attribute { }
    /// <summary>
    /// The header text is dropped here. Unity's HeaderAttribute keeps it in a public header field.
    /// </summary>
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    /// <summary>
    /// Both arguments are dropped here. Unity's RangeAttribute keeps them in public min and max
    /// fields.
    /// </summary>
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    /// <summary>
    /// Only the one-type constructor exists here, and AddComponent reads only m_Type0. Unity's
    /// RequireComponent also takes two or three types, kept in m_Type1 and m_Type2.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute { public Type m_Type0; public RequireComponent(Type t) { m_Type0 = t; } }

    // ---- object model
    public class Object
    {
        internal string m_Name;
        internal bool destroyed;
        // A component's name is its GameObject's name.
        public string name
        {
            get => this is Component c && !(c.go is null) ? c.go.m_Name : m_Name;
            set { if (this is Component c && !(c.go is null)) c.go.m_Name = value; else m_Name = value; }
        }
        // As in Unity, a destroyed object equals null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object exists) => exists != null;
        public override bool Equals(object other) => other is null ? destroyed : other is Object o && this == o;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";
        internal Object Copy() => (Object)MemberwiseClone();

        // Destroyed at the end of the frame (after t seconds if given).
        public static void Destroy(Object obj, float t = 0f) { if (obj != null) Engine.pendingDestroys.Add((obj, Engine.now + t)); }
        // Local position, rotation and scale are kept relative to the new parent.
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Clone(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Engine.Clone(original, parent, true, position, rotation);
        // Components on objects active in the hierarchy, in creation order.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> list = new List<T>();
            // Only components are gathered. So FindObjectsOfType<GameObject>() gives an empty
            // array here, where Unity returns the active game objects.
            foreach (GameObject g in Engine.objects)
                if (g.activeInHierarchy) foreach (Component c in g.m_Components) if (c is T t) list.Add(t);
            return list.ToArray();
        }
        public static T FindObjectOfType<T>() where T : Object
        {
            T[] all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }
    }
    public class Component : Object
    {
        internal GameObject go;
        public Transform transform => go?.transform;
        public GameObject gameObject => go;
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string tag) => go.CompareTag(tag);
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
    }
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour b) Engine.Refresh(b);
            }
        }
    }
    public class YieldInstruction { }
    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int frame;
        internal double until;
        internal bool done;
        internal Coroutine() { }
    }
    // Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy and OnApplicationQuit are
    // found by name (private ones and base classes' too) and called by Engine; others by GameObject.SendMessage.
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, on, started, dying;
        // Runs the first segment at once; the rest is resumed by Engine.Frame.
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Engine.routines) if (ReferenceEquals(c.owner, this) && c.root == routine) c.done = true;
        }
        public void StopCoroutine(Coroutine routine) { if (!(routine is null)) routine.done = true; }
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Engine.routines) if (ReferenceEquals(c.owner, this)) c.done = true;
        }
        public static void print(object message) => Debug.Log(message);
    }
    public class ScriptableObject : Object { }
    public class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        Transform m_Transform;
        internal bool m_Active = true;
        string m_Tag = "Untagged";
        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_Transform = new Transform();
            Attach(m_Transform);
            Engine.objects.Add(this);
            foreach (Type t in components) AddComponent(t);
        }
        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get => m_Tag; set => m_Tag = value; }
        public bool CompareTag(string tag) => m_Tag == tag;
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && !destroyed && (m_Transform.parentT is null || m_Transform.parentT.go.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            bool was = activeInHierarchy;
            m_Active = value;
            Physics.dirty = true;
            if (was != activeInHierarchy) Engine.RefreshTree(this);
        }

        // On an active object Awake and OnEnable run at once (unless Engine.building).
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(m_Transform is RectTransform)) SwapToRect();
                return m_Transform;
            }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) is null) AddComponent(r.m_Type0);
            Component c = (Component)Activator.CreateInstance(type, true);
            // Unity's serialization leaves no serialized string or curve null: a public or [SerializeField] string starts as
            // "", a curve as one without keys.
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    if ((f.FieldType == typeof(string) || f.FieldType == typeof(AnimationCurve)) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && f.GetValue(c) == null)
                        f.SetValue(c, f.FieldType == typeof(string) ? (object)"" : new AnimationCurve());
            Attach(c);
            if (c is MonoBehaviour b) Engine.Refresh(b);
            return c;
        }
        internal void Attach(Component c)
        {
            c.go = this;
            m_Components.Add(c);
            if (c is MonoBehaviour b) Engine.behaviours.Add(b);
            if (c is Collider || c is Rigidbody) Physics.Register(c);
        }
        void SwapToRect()
        {
            Transform old = m_Transform;
            RectTransform r = new RectTransform { go = this, m_Pos = old.m_Pos, m_Rot = old.m_Rot, m_Scale = old.m_Scale, parentT = old.parentT };
            if (!(r.parentT is null)) r.parentT.children[r.parentT.children.IndexOf(old)] = r;
            foreach (Transform child in old.children) { child.parentT = r; r.children.Add(child); }
            m_Components[m_Components.IndexOf(old)] = r;
            m_Transform = r;
            old.destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components) if (c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_Components) if (c is T t) list.Add(t);
            return list.ToArray();
        }
        // Self first, then children depth first; without includeInactive only objects active in the hierarchy.
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>(1);
            if (includeInactive || activeInHierarchy) Collect(list, includeInactive, true);
            return list.Count > 0 ? list[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(list, includeInactive, false);
            return list.ToArray();
        }
        void Collect<T>(List<T> list, bool includeInactive, bool firstOnly)
        {
            foreach (Component c in m_Components)
                if (c is T t) { list.Add(t); if (firstOnly) return; }
            foreach (Transform child in m_Transform.children)
            {
                if (!includeInactive && !child.go.m_Active) continue;
                child.go.Collect(list, includeInactive, firstOnly);
                if (firstOnly && list.Count > 0) return;
            }
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = m_Transform; !(t is null); t = t.parentT)
            {
                if (!includeInactive && !t.go.activeInHierarchy) continue;
                T c = t.go.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        // Calls the named method (no argument or one) on every MonoBehaviour of this object, enabled or not.
        public void SendMessage(string methodName, object value = null)
        {
            // Nothing is logged when no behaviour has the method, and there is no options
            // parameter. Unity's default, SendMessageOptions.RequireReceiver, logs an error when
            // the message finds no receiver.
            foreach (Component c in m_Components.ToArray()) if (c is MonoBehaviour b) Engine.Call(b, methodName, value);
        }

        // Active objects only. "A/B" finds B under any A, "/A/B" only under a root A.
        public static GameObject Find(string name)
        {
            if (!name.Contains("/"))
            {
                foreach (GameObject g in Engine.objects) if (g.m_Name == name && g.activeInHierarchy) return g;
                return null;
            }
            string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (GameObject g in Engine.objects)
            {
                if (g.m_Name != parts[0] || (name.StartsWith("/") && !(g.m_Transform.parentT is null))) continue;
                Transform t = parts.Length > 1 ? g.m_Transform.Find(parts[1]) : g.m_Transform;
                if (!(t is null) && t.go.activeInHierarchy) return t.go;
            }
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject g in Engine.objects) if (g.m_Tag == tag && g.activeInHierarchy) list.Add(g);
            return list.ToArray();
        }
    }
    public enum Space { World, Self }
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_Pos;
        internal Quaternion m_Rot = Quaternion.identity;
        internal Vector3 m_Scale = Vector3.one;
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => m_Pos; set => m_Pos = value; }
        // Rotations are normalised on assignment, as Unity does (a rotation built from rounded parts arrives whole).
        public Quaternion localRotation { get => m_Rot; set => m_Rot = value.normalized; }
        public Vector3 localScale { get => m_Scale; set => m_Scale = value; }
        public Vector3 localEulerAngles { get => m_Rot.eulerAngles; set => m_Rot = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => parentT is null ? m_Pos : parentT.TransformPoint(m_Pos);
            set => m_Pos = parentT is null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT is null ? m_Rot : parentT.rotation * m_Rot;
            set => m_Rot = (parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value).normalized;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentT is null ? m_Scale : Vector3.Scale(parentT.lossyScale, m_Scale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }

        // Setting parent keeps the world position, rotation and scale, as in Unity.
        public Transform parent { get => parentT; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool was = go.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                m_Scale = p is null ? scale : Div(scale, p.lossyScale);
            }
            if (was != go.activeInHierarchy) Engine.RefreshTree(go);
        }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        // Roots all answer 0.
        public int GetSiblingIndex() => parentT is null ? 0 : parentT.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            // A root is left where it is. In Unity, roots have sibling indices too (their order
            // among the scene's roots), which GetSiblingIndex here reports as 0 for every root.
            if (parentT is null) return;
            parentT.children.Remove(this);
            parentT.children.Insert(Math.Max(0, Math.Min(index, parentT.children.Count)), this);
        }
        // A child by name or by relative path "A/B", active or not.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children) if (c.go.m_Name == part) { next = c; break; }
                if (next is null) return null;
                t = next;
            }
            return t;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = m_Pos + m_Rot * Vector3.Scale(m_Scale, p);
            return parentT is null ? v : parentT.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            if (!(parentT is null)) position = parentT.InverseTransformPoint(position);
            return Div(Quaternion.Inverse(m_Rot) * (position - m_Pos), m_Scale);
        }
        public Vector3 TransformVector(Vector3 v)
        {
            v = m_Rot * Vector3.Scale(m_Scale, v);
            return parentT is null ? v : parentT.TransformVector(v);
        }
        public Vector3 InverseTransformVector(Vector3 vector)
        {
            if (!(parentT is null)) vector = parentT.InverseTransformVector(vector);
            return Div(Quaternion.Inverse(m_Rot) * vector, m_Scale);
        }
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0f ? a.x : a.x / b.x, b.y == 0f ? a.y : a.y / b.y, b.z == 0f ? a.z : a.z / b.z);

        public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) m_Rot = (m_Rot * q).normalized;
            else rotation = (q * rotation).normalized;
        }
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, Vector3.up);
        }
        // By index over the live list, as Unity does.
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }
    }
    public class RectTransform : Transform { public Vector2 sizeDelta { get; set; } }
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Only isDone exists here. Unity's AsyncOperation also reports progress and raises a
        /// completed event.
        /// </summary>
        volatile bool m_Done;
        // Set by the operation (e.g. a web request) when it has finished; a coroutine waits until then.
        public bool isDone { get => m_Done; internal set => m_Done = value; }
    }
    public class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public class WaitForSecondsRealtime : YieldInstruction { internal readonly float seconds; public WaitForSecondsRealtime(float time) { seconds = time; } }
    public class WaitForEndOfFrame : YieldInstruction { }
    public class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>
    /// The stand-in's player loop. The host and the tests drive it; nothing runs on its own.
    /// - Build a scene: set Engine.building = true, make the objects (new GameObject(name), AddComponent,
    ///   transform.SetParent(p, false), field values), then call Engine.Wake(): it clears building and runs
    ///   Awake/OnEnable of every active behaviour in creation order. Start follows in the first Frame. Without
    ///   building, AddComponent/SetActive/enabled/Instantiate run Awake/OnEnable/OnDisable at once, as at run time.
    ///   UI objects that src looks up as RectTransform: new GameObject(name, typeof(RectTransform)).
    ///   Prefabs: keep the template active under an inactive root object, so it never wakes; Instantiate copies
    ///   activeSelf, so the clone is live wherever it is put.
    /// - Step: set Time.fixedDeltaTime (default 0.02), then call Engine.Frame(seconds) per frame: Start of new
    ///   behaviours (again before each fixed step and before Update), FixedUpdate steps for the time passed (each followed by the physics step with its collision and
    ///   trigger messages, then WaitForFixedUpdate), Update, coroutines, LateUpdate, OnGUI (once per key pressed, then
    ///   once), WaitForEndOfFrame coroutines, pending Destroys. The host passes real elapsed time; a test may pass a
    ///   fixed frame time.
    /// - Input: Input.SetKey(KeyCode, pressed) between frames (GetKeyDown/Up are true during the next Frame),
    ///   Input.SetAxis(name, value) for mouse and joystick axes (kept until set again), Input.mousePosition, and
    ///   the Input.axes table (virtual button/axis name to keys).
    /// - Quit: after Application.Quit, quitRequested is true and OnApplicationQuit is sent at the end of the frame.
    /// - Tear down: Engine.Reset() sends OnApplicationQuit if Quit was asked, then OnDisable/OnDestroy to every
    ///   behaviour, destroys every object (so they all equal null) and clears the registries, the physics world, time
    ///   and input. Settings (Time.fixedDeltaTime, Input.axes, Application.persistentDataPath, the layer collision
    ///   matrix) are kept.
    /// Exceptions thrown by behaviours and coroutines are logged (Debug.LogException) and the loop goes on, as in Unity.
    /// </summary>
    public static class Engine
    {
        public static bool building;
        public static bool quitRequested { get; internal set; }
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<(Object obj, double at)> pendingDestroys = new List<(Object obj, double at)>();
        internal static double now, fixedNow, realNow;
        static bool quitSent;
        static readonly Dictionary<(Type, string), (MethodInfo method, bool arg)> methods = new Dictionary<(Type, string), (MethodInfo, bool)>();
        static readonly object Keep = new object();

        public static void Wake()
        {
            building = false;
            foreach (MonoBehaviour b in behaviours.ToArray()) Refresh(b);
        }

        public static void Frame(float deltaTime)
        {
            Time.frameCount++;
            Input.NextFrame();
            realNow += deltaTime;
            Time.unscaledDeltaTime = deltaTime;
            Time.realtimeSinceStartup = (float)realNow;
            double dt = deltaTime * Time.timeScale, end = now + dt;
            StartPending();
            // No Time.maximumDeltaTime cap applies here, unlike Unity. For example, Frame(1f) with
            // the default 0.02 step runs 50 FixedUpdate steps, and Update then sees Time.deltaTime
            // 1; Unity would clamp both the fixed steps and deltaTime for such a long frame.
            while (fixedNow + Time.fixedDeltaTime <= end + 1e-9)
            {
                fixedNow += Time.fixedDeltaTime;
                now = fixedNow;
                Time.time = Time.fixedTime = (float)fixedNow;
                Time.deltaTime = Time.fixedDeltaTime;
                StartPending();
                Broadcast("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Resume(0);
            }
            now = end;
            Time.time = (float)end;
            Time.deltaTime = (float)dt;
            StartPending();
            Broadcast("Update");
            Resume(1);
            Broadcast("LateUpdate");
            // OnGUI once per key pressed this frame (Event.current is that key), then once for the repaint.
            foreach (KeyCode k in Input.KeysDown()) { Event.current = new Event { isKey = true, keyCode = k }; Broadcast("OnGUI"); }
            Event.current = new Event();
            Broadcast("OnGUI");
            Event.current = null;
            Resume(2);
            DestroyPending();
            if (quitRequested) SendQuit();
        }

        public static void Reset()
        {
            if (quitRequested) SendQuit();
            MonoBehaviour[] all = behaviours.ToArray();
            foreach (MonoBehaviour b in all)
            {
                b.dying = true;
                if (b.on) { b.on = false; Call(b, "OnDisable"); }
            }
            foreach (MonoBehaviour b in all) if (b.awoken) Call(b, "OnDestroy");
            foreach (GameObject g in objects)
            {
                g.destroyed = true;
                foreach (Component c in g.m_Components) c.destroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            routines.Clear();
            pendingDestroys.Clear();
            Physics.Clear();
            now = fixedNow = realNow = 0;
            Time.time = Time.fixedTime = Time.deltaTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Input.Clear();
            quitRequested = quitSent = building = false;
        }

        static void SendQuit()
        {
            if (quitSent) return;
            quitSent = true;
            foreach (MonoBehaviour b in behaviours.ToArray()) if (b.gameObject.activeInHierarchy) Call(b, "OnApplicationQuit");
        }

        // Start of the behaviours switched on since the last call, as Unity runs before each fixed step and Update.
        // Refresh marks that some are waiting, so a step with none walks no list.
        static bool startsPending;
        static void StartPending()
        {
            if (!startsPending) return;
            startsPending = false;
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.on || b.started) continue;
                b.started = true;
                if (Call(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
            }
        }

        static void Broadcast(string method)
        {
            foreach (MonoBehaviour b in behaviours.ToArray()) if (b.on && b.started) Call(b, method);
        }

        // Calls a method found by name (no parameter or one); exceptions are logged.
        internal static object Call(MonoBehaviour b, string name, object arg = null)
        {
            Type type = b.GetType();
            if (!methods.TryGetValue((type, name), out var m))
            {
                for (Type t = type; m.method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (MethodInfo c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (c.Name == name && c.GetParameters().Length <= 1) { m = (c, c.GetParameters().Length == 1); break; }
                methods[(type, name)] = m;
            }
            if (m.method == null) return null;
            try { return m.method.Invoke(b, BindingFlags.DoNotWrapExceptions, null, m.arg ? new[] { arg } : null, null); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        // Brings a behaviour's Awake/OnEnable/OnDisable up to date with its object's state.
        internal static void Refresh(MonoBehaviour b)
        {
            if (building || b.destroyed) return;
            bool live = !b.dying && b.gameObject.activeInHierarchy;
            if (live && !b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
                live = !b.dying && b.gameObject.activeInHierarchy;
            }
            if (!live) b.StopAllCoroutines();
            bool on = live && b.enabled;
            if (on == b.on) return;
            b.on = on;
            if (on && !b.started) startsPending = true;
            Call(b, on ? "OnEnable" : "OnDisable");
        }

        internal static void RefreshTree(GameObject g)
        {
            foreach (Component c in g.m_Components.ToArray()) if (c is MonoBehaviour b) Refresh(b);
            foreach (Transform t in g.transform.children.ToArray()) RefreshTree(t.go);
        }

        // ---- coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine)
        {
            if (!b.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + b.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = b, root = routine };
            c.stack.Push(routine);
            routines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    c.done = c.stack.Count == 0;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator inner) { c.stack.Push(inner); continue; }
                c.wait = y;
                c.frame = Time.frameCount;
                c.until = y is WaitForSeconds s ? now + s.seconds : y is WaitForSecondsRealtime r ? realNow + r.seconds : 0;
                return;
            }
        }

        // phase 0: after a FixedUpdate step, 1: after Update, 2: end of frame.
        static void Resume(int phase)
        {
            foreach (Coroutine c in routines.ToArray())
                if (!c.done && Ready(c, phase)) { c.wait = null; Step(c); }
            routines.RemoveAll(c => c.done);
        }

        static bool Ready(Coroutine c, int phase)
        {
            object w = c.wait;
            if (w is WaitForFixedUpdate) return phase == 0;
            if (w is WaitForEndOfFrame) return phase == 2;
            if (phase != 1 || c.frame == Time.frameCount) return false;
            if (w is WaitForSeconds) return now + 1e-6 >= c.until;
            if (w is WaitForSecondsRealtime) return realNow + 1e-6 >= c.until;
            if (w is AsyncOperation op) return op.isDone;
            if (w is Coroutine inner) return inner.done;
            return true;
        }

        // ---- destroy
        static void DestroyPending()
        {
            if (pendingDestroys.Count == 0) return;
            List<(Object obj, double at)> due = pendingDestroys.FindAll(p => p.at <= now + 1e-6);
            pendingDestroys.RemoveAll(p => p.at <= now + 1e-6);
            foreach ((Object obj, double at) p in due) DestroyNow(p.obj);
            behaviours.RemoveAll(b => b.destroyed);
            objects.RemoveAll(g => g.destroyed);
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            Physics.dirty = true;
            if (o is GameObject g)
            {
                List<GameObject> tree = new List<GameObject>();
                Gather(g, tree);
                List<MonoBehaviour> dying = new List<MonoBehaviour>();
                foreach (GameObject x in tree)
                    foreach (Component c in x.m_Components) if (c is MonoBehaviour b) { b.dying = true; dying.Add(b); }
                foreach (MonoBehaviour b in dying) Refresh(b);
                foreach (MonoBehaviour b in dying) if (b.awoken) Call(b, "OnDestroy");
                foreach (GameObject x in tree)
                {
                    x.destroyed = true;
                    foreach (Component c in x.m_Components) c.destroyed = true;
                }
                g.transform.parentT?.children.Remove(g.transform);
            }
            else if (o is Component c)
            {
                // Destroying a Transform is ignored silently here. Unity also refuses, but it logs
                // an error saying that destroying the transform component is not allowed.
                if (c is Transform) return;
                if (c is MonoBehaviour b)
                {
                    b.dying = true;
                    Refresh(b);
                    if (b.awoken) Call(b, "OnDestroy");
                }
                c.destroyed = true;
                c.go.m_Components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void Gather(GameObject g, List<GameObject> tree)
        {
            tree.Add(g);
            foreach (Transform t in g.transform.children) Gather(t.go, tree);
        }

        // ---- Instantiate: the hierarchy is copied, each component field by field (Unity's serialization rules:
        // [NonSerialized] and readonly fields and values of non-serializable classes keep the new object's own),
        // and references into the copied hierarchy, also inside arrays, List<T> and [Serializable] classes, point
        // to the copies.
        internal static T Clone<T>(T original, Transform parent, bool place, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject from = original as GameObject ?? (original as Component)?.gameObject;
            if (from is null)
            {
                // This is a shallow MemberwiseClone, so reference fields such as arrays and lists
                // stay shared with the original. Unity's Instantiate of, for example, a
                // ScriptableObject copies its serialized data, so the copy gets its own lists.
                Object copy = original.Copy();
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            bool was = building;
            building = true;
            GameObject root = CloneTree(from, map);
            foreach (KeyValuePair<object, object> p in map)
                if (p.Key is Component c) CopyFields(c, p.Value, map, 0);
            root.name = from.name + "(Clone)";
            root.transform.SetParent(parent, false);
            if (place)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            building = was;
            if (!was) RefreshTree(root);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject from, Dictionary<object, object> map)
        {
            GameObject to = new GameObject(from.name) { m_Active = from.m_Active, tag = from.tag, layer = from.layer };
            map[from] = to;
            foreach (Component c in from.m_Components)
            {
                Component k;
                if (c is Transform t)
                {
                    Transform kt = (Transform)to.AddComponent(c.GetType());
                    kt.m_Pos = t.m_Pos;
                    kt.m_Rot = t.m_Rot;
                    kt.m_Scale = t.m_Scale;
                    k = kt;
                }
                else
                {
                    k = (Component)Activator.CreateInstance(c.GetType(), true);
                    to.Attach(k);
                }
                if (c is Behaviour b) ((Behaviour)k).m_Enabled = b.m_Enabled;
                map[c] = k;
            }
            foreach (Transform child in from.transform.children)
            {
                Transform kid = CloneTree(child.go, map).transform;
                kid.parentT = to.transform;
                to.transform.children.Add(kid);
            }
            return to;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            for (Type t = from.GetType(); t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour)
                && t != typeof(Transform) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    object v = CopyValue(f.GetValue(from), map, depth);
                    if (v != Keep) f.SetValue(to, v);
                }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (v is string || t.IsPrimitive || t.IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            if (v is Delegate d)
            {
                Delegate r = null;
                foreach (Delegate x in d.GetInvocationList())
                    r = Delegate.Combine(r, x.Target != null && map.TryGetValue(x.Target, out object target) ? Delegate.CreateDelegate(t, target, x.Method) : x);
                return r;
            }
            if (depth > 10) return Keep;
            if (v is Array a)
            {
                Array r = (Array)a.Clone();
                if (a.Rank == 1 && !t.GetElementType().IsPrimitive)
                    for (int i = 0; i < a.Length; i++)
                    {
                        object e = CopyValue(a.GetValue(i), map, depth + 1);
                        if (e != Keep) r.SetValue(e, i);
                    }
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v)
                {
                    object c = CopyValue(e, map, depth + 1);
                    list.Add(c == Keep ? e : c);
                }
                return list;
            }
            bool serializable = false;
            for (Type b = t; b != null && !serializable && b.Namespace?.StartsWith("System") != true; b = b.BaseType)
                serializable = b.IsDefined(typeof(SerializableAttribute), false);
            if (!serializable) return t.IsValueType ? v : Keep;
            object copy = t.IsValueType ? v
                : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }
}
