// Stands in for the Unity engine's object model (UnityEngine): Object, GameObject, components, transforms,
// cameras and canvases. Positions are world positions; a transform's parent carries no local-space math.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

[Flags]
public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

public class Object
{
    // Every live object in creation order: FindObjectsOfType, the frame loop and Engine.Reset read it.
    internal static readonly List<Object> Live = new();
    static readonly List<(Object Obj, float At)> Doomed = new();
    static int _lastId;
    readonly int _id = ++_lastId;
    string _name = "";
    internal bool destroyed;

    public Object() => Live.Add(this);
    public string name
    {
        get => this is Component c && c.gameObject is not null ? c.gameObject._name : _name;
        set { if (this is Component c && c.gameObject is not null) c.gameObject._name = value; else _name = value; }
    }
    public HideFlags hideFlags { get; set; }

    // Unity destroys at the end of the frame (Engine.Frame flushes); DestroyImmediate does it now.
    public static void Destroy(Object obj, float t = 0f) { if (obj) Doomed.Add((obj, Time.time + t)); }
    public static void DestroyImmediate(Object obj) { if (obj) obj.Kill(); }
    internal static void FlushDestroyed(bool forget = false)
    {
        Predicate<(Object Obj, float At)> due = d => forget || d.At <= Time.time;
        var now = Doomed.FindAll(due);
        Doomed.RemoveAll(due);
        if (!forget) foreach (var d in now) d.Obj.Kill();
    }
    internal virtual void Kill() { destroyed = true; Drop(Live, this); }
    // By reference: a destroyed object Equals every other destroyed one, as in Unity.
    internal static void Drop<T>(List<T> list, T item) where T : Object { int i = list.FindIndex(x => ReferenceEquals(x, item)); if (i >= 0) list.RemoveAt(i); }

    static bool Active(Object o) => o is Component c ? c.gameObject && c.gameObject.activeInHierarchy : o is not GameObject g || g.activeInHierarchy;
    public static T[] FindObjectsOfType<T>() where T : Object => Live.OfType<T>().Where(Active).ToArray();
    public static T FindObjectOfType<T>() where T : Object => Live.OfType<T>().FirstOrDefault(Active);

    public static bool operator ==(Object a, Object b)
    {
        bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
        return an || bn ? an && bn : ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => o is not null && !o.destroyed;
    public override bool Equals(object o) => o is Object u ? this == u : o is null && destroyed;
    public override int GetHashCode() => _id;
    public override string ToString() => $"{name} ({GetType().FullName})";
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    /// <summary>
    /// Sends no Awake or OnEnable, which Unity sends to a ScriptableObject when it creates one.
    /// </summary>
    public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
}

public sealed class GameObject : Object
{
    internal static GameObject building;   // the owner of a component under construction
    internal readonly List<Component> components = new();
    bool _active = true;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) : this(name, Type.EmptyTypes) { }
    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        Attach(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
        foreach (Type t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
    }
    public Transform transform { get; private set; }
    public GameObject gameObject => this;
    /// <summary>
    /// Any string is accepted here; Unity throws when a tag is set that is not defined in the
    /// project's tag list.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    public bool CompareTag(string t) => tag == t;
    public bool activeInHierarchy => _active && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
    /// <summary>
    /// Only Awake reaches behaviours that have not yet woken. Unity also sends OnEnable on
    /// activation and OnDisable on deactivation, and this stub never sends either.
    /// </summary>
    public void SetActive(bool value)
    {
        _active = value;
        if (value) foreach (var mb in GetComponentsInChildren<MonoBehaviour>()) mb.Wake();
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type)
    {
        if (typeof(Transform).IsAssignableFrom(type))
            return type == typeof(RectTransform) && transform is not RectTransform ? ToRect() : null;
        Component c = Attach(type);
        (c as MonoBehaviour)?.Wake();
        return c;
    }
    Component Attach(Type type)
    {
        GameObject outer = building;
        building = this;
        try
        {
            var c = (Component)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DoNotWrapExceptions, null, null, null);
            components.Add(c);
            if (c is Transform t) transform = t;
            return c;
        }
        finally { building = outer; }
    }
    // Unity swaps the Transform for a RectTransform when one is added.
    RectTransform ToRect()
    {
        Transform old = transform;
        var rt = (RectTransform)Attach(typeof(RectTransform));
        rt.position = old.position;
        rt.rotation = old.rotation;
        if (old.parent is not null) { rt.parentRef = old.parent; old.parent.children[old.parent.children.IndexOf(old)] = rt; }
        foreach (Transform ch in old.children) { ch.parentRef = rt; rt.children.Add(ch); }
        components.Remove(rt);
        components[0] = rt;
        old.Kill();
        return rt;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var list = new List<T>();
        Collect(this, includeInactive, list);
        return list.ToArray();
    }
    static void Collect<T>(GameObject g, bool inactive, List<T> list)
    {
        if (!inactive && !g.activeInHierarchy) return;
        list.AddRange(g.components.OfType<T>());
        foreach (Transform ch in g.transform.children.ToArray()) Collect(ch.gameObject, inactive, list);
    }
    /// <summary>
    /// Walks the parents whatever their active state, while Unity's overload without
    /// includeInactive skips components on inactive GameObjects.
    /// </summary>
    public T GetComponentInParent<T>()
    {
        for (Transform t = transform; t is not null; t = t.parent)
            foreach (Component c in t.gameObject.components) if (c is T found) return found;
        return default;
    }

    // Destroying a GameObject destroys its components and its children.
    internal override void Kill()
    {
        if (destroyed) return;
        base.Kill();
        foreach (Component c in components.ToArray()) c.Kill();
        foreach (Transform ch in transform.children.ToArray()) ch.gameObject.Kill();
        transform.SetParent(null);
    }
}

public class Component : Object
{
    public Component() => gameObject = GameObject.building;
    public GameObject gameObject { get; private set; }
    public Transform transform => gameObject?.transform;
    public string tag { get => gameObject.tag; set => gameObject.tag = value; }
    public bool CompareTag(string t) => gameObject.CompareTag(t);
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public Component GetComponent(Type type) => gameObject.GetComponent(type);
    public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    internal override void Kill()
    {
        if (destroyed) return;
        base.Kill();
        if (gameObject is not null) Drop(gameObject.components, this);
    }
}

public class Behaviour : Component
{
    /// <summary>
    /// A plain flag here: changing it sends no OnEnable or OnDisable, which Unity would send.
    /// </summary>
    public bool enabled { get; set; } = true;
    public bool isActiveAndEnabled => enabled && !destroyed && gameObject && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    // Unity's messages (Awake, Start, Update, OnGUI, OnDestroy) are found by name, whatever their visibility.
    static readonly Dictionary<(Type, string), MethodInfo> Messages = new();
    internal bool awoken, started;

    internal static MethodInfo Message(Type type, string name)
    {
        if (Messages.TryGetValue((type, name), out MethodInfo m)) return m;
        for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
        return Messages[(type, name)] = m;
    }
    internal bool Has(string message) => Message(GetType(), message) != null;
    internal void Send(string message) => Message(GetType(), message)?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);

    internal void Wake()
    {
        if (awoken || destroyed || !gameObject.activeInHierarchy) return;
        awoken = true;
        Send("Awake");
    }
    internal void Tick()
    {
        Wake();
        if (!started) { started = true; Send("Start"); }
        Send("Update");
    }
    internal override void Kill()
    {
        if (destroyed) return;
        base.Kill();
        if (awoken) Send("OnDestroy");
    }
}

public class Transform : Component, IEnumerable
{
    internal Transform parentRef;
    internal readonly List<Transform> children = new();
    public Vector3 position { get; set; }
    public Quaternion rotation { get; set; } = Quaternion.identity;
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;
    public Transform parent { get => parentRef; set => SetParent(value); }
    /// <summary>
    /// worldPositionStays is ignored, so the world position always stays; in Unity, false keeps the
    /// local position instead, so the object moves with its new parent.
    /// </summary>
    public void SetParent(Transform p, bool worldPositionStays = true)
    {
        if (parentRef is not null) Drop(parentRef.children, this);
        parentRef = p;
        p?.children.Add(this);
    }
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();   // a snapshot: callers may destroy or add
    /// <summary>
    /// No scale is applied here, while Unity's TransformPoint also multiplies by lossyScale.
    /// </summary>
    public Vector3 TransformPoint(Vector3 p) => position + rotation * p;
    public Vector3 InverseTransformPoint(Vector3 p) => Quaternion.Inverse(rotation) * (p - position);
}

public sealed class RectTransform : Transform
{
    // Stand-in: set directly; the rect around position, in world units (screen pixels, y up, on an overlay canvas).
    public Rect rect { get; set; }
    public void GetWorldCorners(Vector3[] corners)
    {
        Rect r = rect;
        corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
        corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
        corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
        corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
    }
}

public static class RectTransformUtility
{
    public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? worldPoint : cam.WorldToScreenPoint(worldPoint);
}

public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

public sealed class Canvas : Behaviour
{
    public RenderMode renderMode { get; set; }
    public Camera worldCamera { get; set; }
    public Canvas rootCanvas
    {
        get
        {
            Canvas top = this;
            for (Transform t = transform.parent; t is not null; t = t.parent) if (t.GetComponent<Canvas>() is Canvas c) top = c;
            return top;
        }
    }
}

public sealed class Camera : Behaviour
{
    public float fieldOfView { get; set; } = 60f;   // vertical, degrees
    public float aspect => (float)Screen.width / Screen.height;
    public static Camera main => Live.OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));

    // Perspective projection: screen pixels from the bottom-left, z = depth along the camera's forward.
    public Vector3 WorldToScreenPoint(Vector3 p)
    {
        Vector3 l = transform.InverseTransformPoint(p);
        float f = 1f / MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        return new((l.x * f / aspect / l.z + 1f) * 0.5f * Screen.width, (l.y * f / l.z + 1f) * 0.5f * Screen.height, l.z);
    }
}
