// Stand-in for the Unity engine, not the engine: only the members src/ calls, plus the frame loop
// (Engine.Frame), scene loading and plain box physics that the game needs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine;

public class Object
{
    public string name;

    /// <summary>
    /// Copies only the source's own components, each as a shallow copy, and no child objects,
    /// whereas Unity copies the whole hierarchy. It also accepts only a GameObject, where Unity
    /// takes any Object.
    /// </summary>
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
    {
        var source = (GameObject)original;
        var copy = new GameObject(source.name + "(Clone)") { tag = source.tag };
        foreach (var component in source.components.Skip(1))
        {
            var clone = copy.Add((Component)component.MemberwiseClone());
            if (clone is MonoBehaviour script) script.awoke = script.started = false;
        }
        copy.transform.position = position;
        return copy;
    }

    /// <summary>
    /// Removes the object at once, whereas Unity destroys it after the current frame's Update loop.
    /// Unity also accepts components, which this cast rejects.
    /// </summary>
    public static void Destroy(Object obj) => Engine.objects.Remove((GameObject)obj);

    public static void DontDestroyOnLoad(Object target) => ((GameObject)target).kept = true;
}

public class GameObject : Object
{
    internal readonly List<Component> components = new();
    internal bool kept;
    public string tag = "Untagged";
    public bool activeSelf { get; private set; } = true;
    public Transform transform => (Transform)components[0];

    public GameObject(string name)
    {
        this.name = name;
        Add(new Transform());
        Engine.objects.Add(this);
    }

    /// <summary>
    /// Only sets the flag; Unity also calls OnEnable or OnDisable on the object's scripts.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

    internal Component Add(Component component)
    {
        component.gameObject = this;
        components.Add(component);
        return component;
    }

    /// <summary>
    /// A tag that is not defined gives null in this stub, whereas Unity throws.
    /// </summary>
    public static GameObject FindGameObjectWithTag(string tag) =>
        Engine.objects.FirstOrDefault(o => o.activeSelf && o.tag == tag);
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public string tag { get => gameObject.tag; set => gameObject.tag = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Transform : Component
{
    readonly List<Transform> children = new();

    public Vector3 position
    {
        get;
        set
        {
            foreach (var child in children) child.position += value - field;
            field = value;
        }
    }

    public Transform parent
    {
        get;
        set
        {
            field?.children.Remove(this);
            field = value;
            value?.children.Add(this);
        }
    }

    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public void SetParent(Transform p) => parent = p;
    public Transform FindChild(string n) => children.FirstOrDefault(c => c.gameObject.name == n);
}

public class MonoBehaviour : Component
{
    internal bool awoke, started;

    public static void print(object message) => Debug.Log(message);

    public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Engine.time + time));
}

// The engine player's loop: one call is one frame of 0.02 s.
public static class Engine
{
    public static readonly List<GameObject> objects = new();
    internal static readonly List<(MonoBehaviour script, string method, double at)> invokes = new();
    internal static double time;
    static readonly HashSet<(Collider, Collider)> met = new();
    static float fixedTime;

    public static void Frame()
    {
        if (SceneManagement.SceneManager.pending >= 0) Load();
        foreach (var s in Scripts(false).Where(s => !s.awoke)) { s.awoke = true; Send(s, "Awake"); }
        foreach (var s in Scripts(false).Where(s => !s.started)) { s.started = true; Send(s, "Start"); }
        for (fixedTime += 0.02f * Time.timeScale; fixedTime >= 0.02f; fixedTime -= 0.02f)
        {
            time += 0.02;
            foreach (var s in Scripts(true)) Send(s, "FixedUpdate");
            Physics();
        }
        foreach (var s in Scripts(true)) Send(s, "Update");
        Input.touches = new Touch[0];
        foreach (var i in invokes.Where(i => i.at <= time + 0.001).ToList())
        {
            invokes.Remove(i);
            Send(i.script, i.method);
        }
    }

    static void Load()
    {
        objects.RemoveAll(o => !o.kept);
        invokes.RemoveAll(i => !objects.Contains(i.script.gameObject));
        met.Clear();
        var index = SceneManagement.SceneManager.pending;
        SceneManagement.SceneManager.pending = -1;
        SceneManagement.SceneManager.scenes[index]();
    }

    static List<MonoBehaviour> Scripts(bool startedOnly) => objects.Where(o => o.activeSelf)
        .SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(s => s.started || !startedOnly).ToList();

    static void Send(object target, string method, params object[] args) => target.GetType()
        .GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, args);

    static void SendAll(GameObject target, string method, object arg)
    {
        foreach (var s in target.components.OfType<MonoBehaviour>()) Send(s, method, arg);
    }

    // A free box with gravity falls; a box it meets stops it when its centre is over that box,
    // else it falls on past it; triggers only report.
    static void Physics()
    {
        var boxes = objects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<Collider>()).ToList();
        foreach (var box in boxes)
        {
            var body = box.GetComponent<Rigidbody>();
            if (body == null || !body.useGravity || body.resting || box.transform.parent != null) continue;
            body.velocity -= 9.81f * 0.02f;
            box.transform.position += new Vector3(0, body.velocity * 0.02f, 0);
            foreach (var other in boxes)
            {
                Vector3 a = box.transform.position, b = other.transform.position;
                if (other == box || Math.Abs(a.x - b.x) >= (box.size.x + other.size.x) / 2
                    || Math.Abs(a.y - b.y) >= (box.size.y + other.size.y) / 2 || !met.Add((box, other))) continue;
                if (other.isTrigger)
                {
                    SendAll(other.gameObject, "OnTriggerEnter", box);
                    continue;
                }
                if (!body.toppled && Math.Abs(a.x - b.x) < other.size.x / 2)
                {
                    body.resting = true;
                    box.transform.position = new Vector3(a.x, b.y + (box.size.y + other.size.y) / 2, a.z);
                }
                else body.toppled = true;
                SendAll(box.gameObject, "OnCollisionEnter", new Collision { gameObject = other.gameObject });
                SendAll(other.gameObject, "OnCollisionEnter", new Collision { gameObject = box.gameObject });
            }
        }
    }
}

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 left => new(-1, 0, 0);
    public static Vector3 right => new(1, 0, 0);
    public static Vector3 up => new(0, 1, 0);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
}

public struct Quaternion { public static Quaternion identity => new(); }

public class Material : Object { }

public class Renderer : Component { public Material material; }

public class Rigidbody : Component
{
    public bool useGravity;
    internal float velocity;
    internal bool resting, toppled;
}

public class Collider : Component
{
    public bool isTrigger;
    public Vector3 size = new(1, 1, 1);
}

public class Collision { public GameObject gameObject; }

public class AudioSource : Component
{
    /// <summary>
    /// Prints the object's name unless audio is paused, instead of playing a clip as Unity does.
    /// </summary>
    public void Play() { if (!AudioListener.pause) Debug.Log("Sound: " + gameObject.name); }
}

public static class AudioListener { public static bool pause; }

public static class Time { public static float timeScale = 1; }

public enum TouchPhase { Began }

public struct Touch
{
    public TouchPhase phase;
    public Vector2 position;
}

public static class Input { public static Touch[] touches = new Touch[0]; }

/// <summary>
/// Always 960 in this stub, whereas Unity gives the real screen height in pixels.
/// </summary>
public static class Screen { public static int height => 960; }

public enum RuntimePlatform { OSXPlayer, IPhonePlayer, LinuxPlayer }

public static class Application
{
    /// <summary>
    /// A settable field in this stub, whereas Unity's is a read-only property. The tests point it
    /// at a temporary folder.
    /// </summary>
    public static string persistentDataPath = Directory.CreateDirectory(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CubeStack")).FullName;
    /// <summary>
    /// Always LinuxPlayer in this stub, whereas Unity reports the platform it runs on.
    /// </summary>
    public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
}

public static class JsonUtility
{
    static readonly JsonSerializerOptions options = new() { IncludeFields = true };
    public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
    public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
}

public static class Debug { public static void Log(object message) => Console.WriteLine(message); }

public class SerializeField : Attribute { }
