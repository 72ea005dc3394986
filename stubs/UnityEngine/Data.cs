// Engine stand-in (UnityEngine): JsonUtility, UnityWebRequest and ObjectPool.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    // Unity's rules: public fields and [SerializeField] fields of [Serializable] classes and structs, nested objects,
    // arrays and List<T>; no properties, no dictionaries. Strings, arrays, lists and nested objects are never null
    // after FromJson; fields missing from the text keep what the constructor gave them.
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                object obj = Read(doc.RootElement, type, 0);
                Fill(obj, type, 0);
                return obj;
            }
        }

        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            Type t = obj.GetType();
            // The object itself needs no [Serializable]; a primitive or an array gives an empty object, as in Unity.
            if (!IsLeaf(t) && !t.IsArray && !(t.Namespace ?? "").StartsWith("System")) WriteObject(sb, obj, t, prettyPrint, 0);
            else sb.Append("{}");
            return sb.ToString();
        }

        static bool IsLeaf(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string);
        static bool IsComposite(Type t) =>
            t.IsDefined(typeof(SerializableAttribute), false) && !IsLeaf(t) && !t.IsArray && !typeof(Delegate).IsAssignableFrom(t)
            && !typeof(Object).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;
        static bool IsElement(Type t) => t != null && (IsLeaf(t) || IsComposite(t));
        static bool IsField(Type t) => IsLeaf(t) || IsComposite(t) || ((t.IsArray && t.GetArrayRank() == 1 || IsList(t)) && IsElement(ElementType(t)));

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (Type b = t; b != null && b != typeof(object) && b != typeof(ValueType); b = b.BaseType) chain.Insert(0, b);
            foreach (Type b in chain)
                foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly
                        && !f.IsDefined(typeof(NonSerializedAttribute), false) && IsField(f.FieldType))
                        yield return f;
        }

        static object New(Type t) => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

        // ---- reading
        static object Read(JsonElement e, Type t, int depth)
        {
            object obj = New(t);
            foreach (FieldInfo f in Fields(t))
                if (e.TryGetProperty(f.Name, out JsonElement v) && TryValue(v, f.FieldType, depth + 1, out object value))
                    f.SetValue(obj, value);
            return obj;
        }

        static bool TryValue(JsonElement v, Type t, int depth, out object value)
        {
            value = null;
            switch (v.ValueKind)
            {
                case JsonValueKind.String when t == typeof(string):
                    value = v.GetString(); return true;
                case JsonValueKind.True: case JsonValueKind.False:
                    if (t != typeof(bool)) return false;
                    value = v.GetBoolean(); return true;
                case JsonValueKind.Number when t.IsPrimitive || t.IsEnum:
                    try
                    {
                        if (t == typeof(float) || t == typeof(double)) value = Convert.ChangeType(v.GetDouble(), t);
                        else if (t == typeof(ulong)) value = v.GetUInt64();
                        else
                        {
                            long l = v.TryGetInt64(out long i) ? i : (long)v.GetDouble();
                            value = t.IsEnum ? Enum.ToObject(t, l) : t == typeof(bool) ? (object)(l != 0) : Convert.ChangeType(l, t);
                        }
                        return true;
                    }
                    catch (Exception ex) when (ex is OverflowException || ex is FormatException || ex is InvalidCastException) { return false; }
                case JsonValueKind.Object when IsComposite(t) && depth <= MaxDepth:
                    value = Read(v, t, depth); return true;
                case JsonValueKind.Array when ElementType(t) != null:
                    Type et = ElementType(t);
                    var items = new List<object>();
                    foreach (JsonElement item in v.EnumerateArray())
                        items.Add(TryValue(item, et, depth + 1, out object x) ? x : et.IsValueType ? New(et) : null);
                    IList list = t.IsArray ? (IList)Array.CreateInstance(et, items.Count) : (IList)New(t);
                    for (int i = 0; i < items.Count; i++)
                        if (t.IsArray) list[i] = items[i]; else list.Add(items[i]);
                    value = list; return true;
            }
            return false;
        }

        // Unity's serializer has no null for strings, arrays, lists or nested objects: it makes empty ones.
        static void Fill(object obj, Type t, int depth)
        {
            foreach (FieldInfo f in Fields(t))
            {
                Type ft = f.FieldType;
                object v = f.GetValue(obj);
                if (v == null)
                {
                    if (ft == typeof(string)) f.SetValue(obj, "");
                    else if (ft.IsArray) f.SetValue(obj, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (IsList(ft)) f.SetValue(obj, New(ft));
                    else if (IsComposite(ft) && depth < MaxDepth) { v = New(ft); Fill(v, ft, depth + 1); f.SetValue(obj, v); }
                }
                else if (IsComposite(ft) && depth < MaxDepth)
                {
                    Fill(v, ft, depth + 1);
                    if (ft.IsValueType) f.SetValue(obj, v);
                }
                else if (v is IList list && IsComposite(ElementType(ft)) && depth < MaxDepth)
                {
                    Type et = ElementType(ft);
                    for (int i = 0; i < list.Count; i++)
                    {
                        object item = list[i] ?? New(et);
                        Fill(item, et, depth + 1);
                        list[i] = item;
                    }
                }
                else if (v is IList strings && ElementType(ft) == typeof(string))
                    for (int i = 0; i < strings.Count; i++) strings[i] ??= "";
            }
        }

        // ---- writing (numbers in invariant culture; prettyPrint indents by four spaces)
        static void WriteObject(StringBuilder sb, object obj, Type t, bool pretty, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in Fields(t))
            {
                if (IsComposite(f.FieldType) && depth >= MaxDepth) continue;
                if (!first) sb.Append(',');
                first = false;
                NewLine(sb, pretty, depth + 1);
                WriteString(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, depth + 1);
            }
            if (!first) NewLine(sb, pretty, depth);
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int depth)
        {
            if (t == typeof(string)) WriteString(sb, (string)v ?? "");
            else if (t == typeof(bool)) sb.Append((bool)v ? "true" : "false");
            else if (t.IsEnum) sb.Append(Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture));
            else if (t == typeof(float)) sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture));
            else if (t == typeof(double)) sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture));
            else if (t == typeof(char)) sb.Append(((int)(char)v).ToString(CultureInfo.InvariantCulture));
            else if (t.IsPrimitive) sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
            else if (IsComposite(t)) WriteObject(sb, v ?? New(t), t, pretty, depth);
            else
            {
                Type et = ElementType(t);
                sb.Append('[');
                int n = 0;
                if (v != null)
                    foreach (object item in (IList)v)
                    {
                        if (n++ > 0) sb.Append(',');
                        NewLine(sb, pretty, depth + 1);
                        WriteValue(sb, item, et, pretty, depth + 1);
                    }
                if (n > 0) NewLine(sb, pretty, depth);
                sb.Append(']');
            }
        }

        static void NewLine(StringBuilder sb, bool pretty, int depth)
        {
            if (pretty) sb.Append('\n').Append(' ', 4 * depth);
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
namespace UnityEngine.Networking
{
    using System.Net.Http;
    using System.Threading.Tasks;

    // A real HTTP GET on a background task; the coroutine that yields the operation resumes once it is done.
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        static readonly HttpClient http = new HttpClient();
        public string url { get; set; }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri, downloadHandler = new DownloadHandler() };
        /// <summary>
        /// Unlike Unity, which throws when the same request is sent a second time, this stub starts
        /// another GET every time it is called and hands back a fresh operation.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            // The properties change on a thread-pool thread, whereas Unity updates a request only
            // on the main thread. Until isDone is true, result, error, responseCode and the
            // downloaded text can be read half-written here.
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = await http.GetAsync(url))
                    {
                        responseCode = (long)response.StatusCode;
                        downloadHandler.text = await response.Content.ReadAsStringAsync();
                        if (response.IsSuccessStatusCode) result = Result.Success;
                        else
                        {
                            error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                            result = Result.ProtocolError;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Every HttpRequestException is reported here as "Cannot connect to
                    // destination host", including a name that does not resolve. Unity reports
                    // that case separately, as "Cannot resolve destination host".
                    error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
                    result = Result.ConnectionError;
                }
                System.Threading.Interlocked.MemoryBarrier();
                op.isDone = true;
            });
            return op;
        }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; private set; }
        /// <summary>
        /// Dispose does nothing in this stub. In Unity it releases the resources the request holds.
        /// </summary>
        public void Dispose() { }
    }
    public class DownloadHandler { public string text { get; internal set; } }
    public class UnityWebRequestAsyncOperation : UnityEngine.AsyncOperation { public UnityWebRequest webRequest { get; internal set; } }
}
namespace UnityEngine.Pool
{
    public class ObjectPool<T> where T : class
    {
        readonly Stack<T> inactive;
        readonly Func<T> createFunc;
        readonly Action<T> actionOnGet, actionOnRelease, actionOnDestroy;
        readonly bool collectionCheck;
        readonly int maxSize;
        public int CountAll { get; private set; }
        public int CountInactive => inactive.Count;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (createFunc == null) throw new ArgumentNullException(nameof(createFunc));
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            inactive = new Stack<T>(defaultCapacity);
            this.createFunc = createFunc;
            this.actionOnGet = actionOnGet;
            this.actionOnRelease = actionOnRelease;
            this.actionOnDestroy = actionOnDestroy;
            this.collectionCheck = collectionCheck;
            this.maxSize = maxSize;
        }

        public T Get()
        {
            T element;
            if (inactive.Count == 0)
            {
                element = createFunc();
                CountAll++;
            }
            else element = inactive.Pop();
            actionOnGet?.Invoke(element);
            return element;
        }

        // Past maxSize a released element is destroyed instead of kept.
        public void Release(T element)
        {
            if (collectionCheck && inactive.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            actionOnRelease?.Invoke(element);
            if (inactive.Count < maxSize) inactive.Push(element);
            else
            {
                CountAll--;
                actionOnDestroy?.Invoke(element);
            }
        }
    }
}
