// A plain stand-in for Unity's engine modules (UnityEngine.CoreModule and the modules beside it): only
// what the plug-in and its host call, behaving as Unity documents it where the plug-in relies on it.
// There is no renderer and no frame loop: the host sets the time and calls Update itself, and
// Destroy takes effect at once.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

/// <summary>The base of every engine object. A destroyed one compares equal to null.</summary>
public class Object
{
    private static int _lastId;
    private int _id = ++_lastId;
    internal bool Destroyed;

    public virtual string name { get; set; }

    /// <summary>The native object's address, as the IL2CPP interop base class gives it: distinct per object.</summary>
    public IntPtr Pointer => _id;

    public int GetInstanceID() => _id;

    internal void NewIdentity() => _id = ++_lastId;

    public static bool operator ==(Object a, Object b) =>
        a is null ? b is null || b.Destroyed : b is null ? a.Destroyed : ReferenceEquals(a, b);

    public static bool operator !=(Object a, Object b) => !(a == b);

    public override bool Equals(object other) => other is Object o && this == o;

    public override int GetHashCode() => _id;

    /// <summary>A deep copy of the object, its components and its children, placed under parent.</summary>
    public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
    {
        var copy = original.Copy();
        copy.transform.SetParent(parent, worldPositionStays);
        return copy;
    }

    public static void Destroy(Object obj)
    {
        if (obj is GameObject go)
        {
            go.DestroyTree();
            return;
        }
        if (obj is Component c) c.gameObject.Components.Remove(c);
        obj.Destroyed = true;
    }

    public static void DontDestroyOnLoad(Object target) =>
        ((target as Component)?.gameObject ?? (GameObject)target).KeptAcrossScenes = true;

    /// <summary>The first T on an active object, or null.</summary>
    public static T FindObjectOfType<T>() where T : Object =>
        GameObject.All.Where(go => go.activeInHierarchy).SelectMany(go => go.Components).OfType<T>().FirstOrDefault();
}

public sealed class GameObject : Object
{
    /// <summary>Every live GameObject, in the order they were made.</summary>
    internal static readonly List<GameObject> All = new();
    /// <summary>The components; the transform is always the first.</summary>
    internal readonly List<Component> Components = new();
    internal bool KeptAcrossScenes;

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        Components.Add(transform);
        All.Add(this);
    }

    public int layer { get; set; }
    public bool activeSelf { get; private set; } = true;
    public Transform transform { get; private set; }

    internal bool activeInHierarchy =>
        activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value) => activeSelf = value;

    /// <summary>
    /// A component with an IntPtr constructor, as IL2CPP-injected ones have, is made through it.
    /// A RectTransform replaces the plain transform of a new, unparented object.
    /// </summary>
    public T AddComponent<T>() where T : Component
    {
        var ctor = typeof(T).GetConstructor(new[] { typeof(IntPtr) });
        var c = ctor != null ? (T)ctor.Invoke(new object[] { IntPtr.Zero }) : Activator.CreateInstance<T>();
        c.gameObject = this;
        if (c is Transform t)
            Components[0] = transform = t;
        else
            Components.Add(c);
        return c;
    }

    public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

    /// <summary>This object's and its children's T's, depth first; inactive objects only if asked.</summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
        var found = new List<T>();
        Collect(found, includeInactive);
        return found.ToArray();
    }

    private void Collect<T>(List<T> found, bool includeInactive)
    {
        if (!includeInactive && !activeSelf) return;
        found.AddRange(Components.OfType<T>());
        foreach (var child in transform.Children) child.gameObject.Collect(found, includeInactive);
    }

    internal GameObject Copy()
    {
        var copy = new GameObject(name) { layer = layer, activeSelf = activeSelf };
        copy.Components.Clear();
        foreach (var c in Components) copy.Components.Add(c.CopyTo(copy));
        copy.transform = (Transform)copy.Components[0];
        foreach (var child in transform.Children) child.gameObject.Copy().transform.SetParent(copy.transform, false);
        return copy;
    }

    internal void DestroyTree()
    {
        foreach (var child in transform.Children.ToArray()) child.gameObject.DestroyTree();
        foreach (var c in Components) c.Destroyed = true;
        transform.SetParent(null, false);
        All.Remove(this);
        Destroyed = true;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    /// <summary>A component shares its object's name.</summary>
    public override string name
    {
        get => gameObject.name;
        set => gameObject.name = value;
    }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
    public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

    internal virtual Component CopyTo(GameObject owner)
    {
        var copy = (Component)MemberwiseClone();
        copy.gameObject = owner;
        copy.NewIdentity();
        return copy;
    }
}

public class Behaviour : Component
{
    public bool enabled { get; set; } = true;
    public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    public MonoBehaviour() { }
    public MonoBehaviour(IntPtr ptr) { }
}

/// <summary>Position and hierarchy. Positions are world positions; a parent does not move its children.</summary>
public class Transform : Component
{
    private Transform _parent;
    internal List<Transform> Children = new();

    public Vector3 position { get; set; }
    public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
    public Transform parent => _parent;
    public int childCount => Children.Count;

    public Transform GetChild(int index) => Children[index];

    /// <summary>The descendant at a path of child names such as "A/B/C", or null.</summary>
    public Transform Find(string path)
    {
        Transform t = this;
        foreach (var part in path.Split('/'))
        {
            t = t.Children.Find(c => c.name == part);
            if (t is null) return null;
        }
        return t;
    }

    public void SetParent(Transform parent, bool worldPositionStays)
    {
        _parent?.Children.Remove(this);
        _parent = parent;
        parent?.Children.Add(this);
    }

    internal override Component CopyTo(GameObject owner)
    {
        var copy = (Transform)base.CopyTo(owner);
        copy._parent = null;
        copy.Children = new List<Transform>();
        return copy;
    }
}

/// <summary>A UI rectangle. Its rect is sizeDelta plus the anchors' share of its parent's rect.</summary>
public sealed class RectTransform : Transform
{
    public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 offsetMin { get; set; }
    public Vector2 offsetMax { get; set; }
    public Vector2 anchoredPosition { get; set; }
    public Vector2 sizeDelta { get; set; }

    public Rect rect
    {
        get
        {
            var outer = parent is RectTransform p ? p.rect : default;
            return new Rect(0f, 0f, outer.width * (anchorMax.x - anchorMin.x) + sizeDelta.x,
                outer.height * (anchorMax.y - anchorMin.y) + sizeDelta.y);
        }
    }
}

public struct Vector2
{
    public float x;
    public float y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public static Vector2 zero => new Vector2(0f, 0f);
    public static Vector2 one => new Vector2(1f, 1f);
}

public struct Vector3
{
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 up => new Vector3(0f, 1f, 0f);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
}

public struct Vector4
{
    public float x;
    public float y;
    public float z;
    public float w;

    public Vector4(float x, float y, float z, float w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }
}

public struct Color
{
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float r, float g, float b, float a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }
}

public struct Rect
{
    public Rect(float x, float y, float width, float height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }

    public float x { get; }
    public float y { get; }
    public float width { get; }
    public float height { get; }
}

/// <summary>An axis-aligned box around center.</summary>
public struct Bounds
{
    public Bounds(Vector3 center, Vector3 size)
    {
        this.center = center;
        this.size = size;
    }

    public Vector3 center { get; }
    public Vector3 size { get; }
    public Vector3 max => center + size * 0.5f;
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
}

/// <summary>Set by the host before each frame.</summary>
public static class Time
{
    public static float unscaledTime { get; set; }
}

/// <summary>Set by the host.</summary>
public static class Screen
{
    public static int width { get; set; }
    public static int height { get; set; }
}

/// <summary>A perspective camera at its position, looking along +z with a 60° vertical field of view.</summary>
public sealed class Camera : Behaviour
{
    private const float FieldOfView = 60f;

    /// <summary>The first camera on an active object.</summary>
    public static Camera main => FindObjectOfType<Camera>();

    /// <summary>Screen pixels from the bottom-left corner, and the depth in z: 0 or less is behind the camera.</summary>
    public Vector3 WorldToScreenPoint(Vector3 p)
    {
        var eye = transform.position;
        float dx = p.x - eye.x, dy = p.y - eye.y, dz = p.z - eye.z;
        float focal = Screen.height / 2f / MathF.Tan(FieldOfView * MathF.PI / 360f);
        return new Vector3(Screen.width / 2f + dx / dz * focal, Screen.height / 2f + dy / dz * focal, dz);
    }
}

public enum RenderMode
{
    ScreenSpaceOverlay,
}

public sealed class Canvas : Behaviour
{
    public RenderMode renderMode { get; set; }
    public int sortingOrder { get; set; }
}

public class Renderer : Component
{
    public Bounds bounds { get; set; }
}

public sealed class SkinnedMeshRenderer : Renderer
{
}

public sealed class Animator : Behaviour
{
}

public sealed class Sprite : Object
{
    public Rect rect { get; set; }
    public Vector4 border { get; set; }
}

public sealed class Material : Object
{
}

public static class Resources
{
    /// <summary>Every live T, on active and inactive objects alike.</summary>
    public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
        GameObject.All.SelectMany(go => go.Components).OfType<T>().ToArray();
}
