// Engine stand-in (UnityEngine): object model, hierarchy, components, MonoBehaviour lifecycle and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // ---- attributes
    public class SerializeField : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public class RequireComponent : Attribute { public RequireComponent(Type t) { } }

    // ---- object model
    public class Object
    {
        public string name { get; set; }
        public static void Destroy(Object obj, float t = 0f) { }
        public static T Instantiate<T>(T original, Transform parent) where T : Object => default;
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => default;
    }
    public class Component : Object
    {
        public Transform transform => null;
        public GameObject gameObject => null;
        public string tag { get; set; }
        public T GetComponent<T>() => default;
        public T GetComponentInChildren<T>(bool includeInactive = false) => default;
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => null;
        public T GetComponentInParent<T>(bool includeInactive = false) => default;
    }
    public class Behaviour : Component { public bool enabled { get; set; } }
    public class Coroutine { }
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => null;
        public void StopCoroutine(IEnumerator routine) { }
        public static void print(object message) { }
    }
    public class ScriptableObject : Object { }
    public class GameObject : Object
    {
        public Transform transform => null;
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool activeSelf => false;
        public bool activeInHierarchy => false;
        public void SetActive(bool value) { }
        public T GetComponent<T>() => default;
        public T GetComponentInChildren<T>(bool includeInactive = false) => default;
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => null;
        public T GetComponentInParent<T>(bool includeInactive = false) => default;
        public string tag { get; set; }
        public static GameObject Find(string name) => null;
        public static GameObject[] FindGameObjectsWithTag(string tag) => null;
    }
    public enum Space { World, Self }
    public class Transform : Component, IEnumerable
    {
        public Vector3 position { get; set; }
        public Vector3 localPosition { get; set; }
        public Quaternion rotation { get; set; }
        public Quaternion localRotation { get; set; }
        public Vector3 eulerAngles { get => default; set { } }
        public Vector3 localEulerAngles { get; set; }
        public Vector3 localScale { get; set; }
        public Vector3 forward { get; set; }
        public Vector3 up { get; set; }
        public Vector3 right { get; set; }
        public Transform parent { get; set; }
        public int childCount => 0;
        public int GetSiblingIndex() => 0;
        public Transform Find(string n) => null;
        public void Translate(Vector3 translation, Space relativeTo = Space.Self) { }
        public Vector3 InverseTransformPoint(Vector3 position) => default;
        public Vector3 InverseTransformVector(Vector3 vector) => default;
        public void LookAt(Vector3 worldPosition) { }
        public Transform GetChild(int index) => null;
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) { }
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) { }
        public IEnumerator GetEnumerator() => null;
    }
    public class RectTransform : Transform { public Vector2 sizeDelta { get; set; } }
    public class YieldInstruction { }
    public class AsyncOperation : YieldInstruction { }
    public class WaitForSeconds : YieldInstruction { public WaitForSeconds(float seconds) { } }
    public class WaitForEndOfFrame : YieldInstruction { }
}
