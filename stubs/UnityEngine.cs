// Stand-in for the game engine: only what src/ calls, with the lifecycle, coroutines and transform
// tree it relies on; nothing is rendered or simulated. Scene is the host's side.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal bool destroyed;
    public string name;

    // A destroyed object compares equal to null.
    public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);

    public static T Instantiate<T>(T original, Transform parent) where T : Object
    {
        Component component = original as Component;
        GameObject copy = (component?.gameObject ?? original as GameObject).Clone(parent);
        Scene.Scripts(Scene.Tree(copy.transform)).ForEach(s => s.Wake());
        return (T)(component == null ? (Object)copy : copy.components[component.gameObject.components.IndexOf(component)]);
    }

    public static void Destroy(Object obj)
    {
        // The object counts as destroyed, and is unhooked from the tree, at once. Unity instead
        // destroys it after the current frame's Update loop, so until then it still compares
        // unequal to null.
        obj.destroyed = true;
        if (obj is not GameObject gameObject) return;
        gameObject.transform.Detach();
        Scene.Tree(gameObject.transform).SelectMany(g => g.components.Append<Object>(g)).ToList().ForEach(o => o.destroyed = true);
    }

    public static void DestroyImmediate(Object obj) => Destroy(obj);
    /// <summary>
    /// Inactive objects are searched here too, unlike Unity's FindObjectOfType, which skips them by
    /// default.
    /// </summary>
    public static T FindObjectOfType<T>() => Scene.Objects().SelectMany(g => g.components).OfType<T>().FirstOrDefault();
    public static void DontDestroyOnLoad(Object target) { }
}

public class GameObject : Object
{
    internal readonly List<Component> components = new();
    public string tag = "Untagged";
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public Transform transform { get; }

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        Scene.roots.Add(transform);
    }

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T();
        component.Attach(this);
        // Before the first Step, Awake waits for that Step. Unity calls Awake inside AddComponent
        // whenever the object is active.
        if (Scene.running) (component as MonoBehaviour)?.Wake();
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public void SetActive(bool value) => activeSelf = value;
    public bool CompareTag(string tag) => this.tag == tag;

    public void SendMessage(string methodName, object value) =>
        components.OfType<MonoBehaviour>().ToList().ForEach(s => s.Call(methodName, value));

    internal GameObject Clone(Transform parent)
    {
        GameObject copy = new GameObject(name) { tag = tag, activeSelf = activeSelf };
        copy.transform.localPosition = transform.localPosition;
        copy.transform.SetParent(parent);
        foreach (Component component in components.Skip(1)) component.Copy().Attach(copy);
        foreach (Transform child in transform) child.gameObject.Clone(copy.transform);
        return copy;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; private set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    internal Component Copy() => (Component)MemberwiseClone();

    internal virtual void Attach(GameObject owner)
    {
        gameObject = owner;
        owner.components.Add(this);
    }
}

public class Transform : Component, IEnumerable
{
    internal readonly List<Transform> children = new();
    public Transform parent { get; private set; }
    public Vector3 localPosition;

    public Vector3 position
    {
        // Rotation and scale are ignored: a position is the sum of local offsets up the parent
        // chain, whereas Unity applies each parent's full transform.
        get => parent == null ? localPosition : parent.position + localPosition;
        set => localPosition = parent == null ? value : value - parent.position;
    }

    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.GetEnumerator();
    public void Translate(Vector3 translation) => localPosition += translation;

    public void SetParent(Transform newParent)
    {
        Detach();
        parent = newParent;
        (parent?.children ?? Scene.roots).Add(this);
    }

    internal void Detach() => (parent?.children ?? Scene.roots).Remove(this);
}

public class Behaviour : Component
{
    public bool isActiveAndEnabled => gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    internal bool awake, started;
    List<(IEnumerator steps, double resumeAt)> routines;

    public void StartCoroutine(IEnumerator routine) => Resume(routine);
    public void StopAllCoroutines() => routines.Clear();

    void Resume(IEnumerator steps)
    {
        if (steps.MoveNext()) routines.Add((steps, Scene.clock + ((steps.Current as WaitForSeconds)?.seconds ?? 0)));
    }

    internal void Tick()
    {
        // A routine started in Start or Update that yields anything other than WaitForSeconds
        // resumes in this same Step's Tick. Unity resumes such a routine a frame later.
        foreach (var routine in routines.Where(r => r.resumeAt <= Scene.clock + 1e-9).ToList())
        {
            routines.Remove(routine);
            Resume(routine.steps);
        }
    }

    internal void Wake()
    {
        if (awake || !gameObject.activeInHierarchy) return;
        awake = true;
        Call("Awake");
    }

    internal void Call(string methodName, params object[] args) =>
        GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);

    internal override void Attach(GameObject owner)
    {
        base.Attach(owner);
        awake = started = false;
        routines = new();
    }
}

public static class Scene
{
    internal static readonly List<Transform> roots = new();
    internal static double clock;
    internal static bool running;

    internal static IEnumerable<GameObject> Objects() => roots.ToList().SelectMany(Tree);
    internal static IEnumerable<GameObject> Tree(Transform t) => t.children.ToList().SelectMany(Tree).Prepend(t.gameObject);
    internal static List<MonoBehaviour> Scripts(IEnumerable<GameObject> objects) => objects.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();

    public static void Clear(string prefsPath)
    {
        roots.ToList().ForEach(root => Object.Destroy(root.gameObject));
        clock = 0;
        running = Application.quitCalled = false;
        Input.down.Clear();
        PlayerPrefs.path = prefsPath;
    }

    // A prefab template: an asset, not a scene object.
    public static GameObject Asset(string name)
    {
        GameObject asset = new GameObject(name);
        asset.transform.Detach();
        return asset;
    }

    // Fills serialized fields, private ones too, as a scene file would.
    public static void Set(Object target, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields) target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    public static void Step(double seconds)
    {
        Time.deltaTime = (float)seconds;
        clock += seconds;
        running = true;
        Scripts(Objects()).ForEach(s => s.Wake());
        foreach (MonoBehaviour s in Scripts(Objects()).Where(s => s.awake && !s.started && s.isActiveAndEnabled))
        {
            s.started = true;
            s.Call("Start");
        }
        foreach (MonoBehaviour s in Scripts(Objects()).Where(s => s.started && !s.destroyed && s.isActiveAndEnabled)) s.Call("Update");
        foreach (MonoBehaviour s in Scripts(Objects()).Where(s => !s.destroyed)) s.Tick();
        Input.down.Clear();
    }
}

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 left => new Vector3(-1, 0, 0);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + -1 * b;
    public static Vector3 operator *(float f, Vector3 v) => new Vector3(f * v.x, f * v.y, f * v.z);
}

public static class Time { public static float deltaTime; }

public static class Random
{
    static readonly System.Random random = new System.Random();
    public static int Range(int min, int max) => random.Next(min, max);
}

public static class Mathf { public static int RoundToInt(float f) => (int)Math.Round(f); }

// Keeps "key=value" lines in the file at path.
public static class PlayerPrefs
{
    public static string path;

    static Dictionary<string, int> Read() => !File.Exists(path) ? new Dictionary<string, int>()
        : File.ReadAllLines(path).Select(line => line.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]));

    public static int GetInt(string key, int defaultValue) => Read().GetValueOrDefault(key, defaultValue);

    /// <summary>
    /// Each SetInt rewrites the whole file at once, whereas Unity writes PlayerPrefs to disk on
    /// Save or on quit.
    /// </summary>
    public static void SetInt(string key, int value)
    {
        Dictionary<string, int> values = Read();
        values[key] = value;
        File.WriteAllLines(path, values.Select(p => p.Key + "=" + p.Value));
    }
}

public enum KeyCode { Mouse0, Space, Escape }

public static class Input
{
    internal static readonly HashSet<KeyCode> down = new();
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
}

public static class Debug { public static void Log(object message) => Console.WriteLine(message); }

public static class Application
{
    public static bool quitCalled;
    public static void Quit() => quitCalled = true;
}

public class WaitForSeconds
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public class Animator : Behaviour
{
    public string lastTrigger;
    public void SetTrigger(string name) => lastTrigger = name;
}

public class Rigidbody2D : Component { public Vector2 velocity; }
public class Collider2D : Behaviour { }
public class Canvas : Behaviour { }

public class Collision2D { public GameObject gameObject; }

public class Renderer : Component { public Material material = new Material(); }

public class Material : Object
{
    readonly Dictionary<string, Vector2> offsets = new();
    public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
    public Vector2 GetTextureOffset(string name) => offsets.GetValueOrDefault(name);
}

public class SerializeField : Attribute { }
public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
