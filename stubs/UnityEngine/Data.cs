// Engine stand-in (UnityEngine): JsonUtility, UnityWebRequest and ObjectPool.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => default;
        public static string ToJson(object obj, bool prettyPrint = false) => null;
    }
}
namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { Success, ConnectionError, ProtocolError, DataProcessingError }
        public static UnityWebRequest Get(string uri) => null;
        public UnityWebRequestAsyncOperation SendWebRequest() => null;
        public Result result => default;
        public string error => null;
        public DownloadHandler downloadHandler => null;
        public void Dispose() { }
    }
    public class DownloadHandler { public string text => null; }
    public class UnityWebRequestAsyncOperation : UnityEngine.AsyncOperation { }
}
namespace UnityEngine.Pool
{
    public class ObjectPool<T> where T : class
    {
        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000) { }
        public T Get() => default;
        public void Release(T element) { }
    }
}
