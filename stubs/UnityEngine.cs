// A plain stand-in for the Unity engine: only the members that GameManager calls, with the objects,
// components, invokes and frame loop that it needs to run. Nothing is drawn and no sound is played.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine;

/// <summary>
/// The host's side of the engine: starts a scene, plays frames and quits.
/// </summary>
public static class Engine
{
    internal static readonly List<GameObject> objects = new List<GameObject>();

    /// <summary>
    /// Drops the old scene's objects, lets build make the new ones, then wakes every behaviour.
    /// </summary>
    public static void StartScene(Action build)
    {
        objects.Clear();
        Time.time = 0;
        build();
        // Awake reaches the behaviours only after build has set every field, and Start is never
        // sent. In Unity, AddComponent runs Awake at once, before the assignments that follow it.
        Send(b => b.Call("Awake"));
    }

    public static void Frame()
    {
        Time.time += Time.deltaTime;
        // Update goes to every behaviour, on active and inactive objects alike, unlike Unity,
        // which skips inactive ones.
        Send(b => b.Call("Update"));
        Send(b => b.RunDueInvokes());
    }

    public static void Quit()
    {
        Send(b => b.Call("OnApplicationQuit"));
    }

    private static void Send(Action<MonoBehaviour> message)
    {
        Array.ForEach(MonoBehaviour.FindObjectsOfType<MonoBehaviour>(), message);
    }
}

public class GameObject
{
    public string name;
    public GameObject parent;
    public bool activeSelf = true;
    internal readonly List<Component> components = new List<Component>();

    public GameObject(string name, GameObject parent = null)
    {
        this.name = name;
        this.parent = parent;
        Engine.objects.Add(this);
    }

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    public T GetComponent<T>() where T : Component
    {
        return components.OfType<T>().FirstOrDefault();
    }

    public void SetActive(bool value)
    {
        activeSelf = value;
    }
}

public class Component
{
    public GameObject gameObject { get; internal set; }
    public string name => gameObject.name;

    public T GetComponent<T>() where T : Component
    {
        return gameObject.GetComponent<T>();
    }

    /// <summary>
    /// Looks at this object first, then at its children, depth first.
    /// </summary>
    public T GetComponentInChildren<T>() where T : Component
    {
        return Search<T>(gameObject);
    }

    private static T Search<T>(GameObject start) where T : Component
    {
        return start.GetComponent<T>() ?? Engine.objects.Where(o => o.parent == start).Select(Search<T>).FirstOrDefault(c => c != null);
    }
}

public class MonoBehaviour : Component
{
    private class Invocation
    {
        public string method;
        public float next, rate;
    }

    private readonly List<Invocation> invocations = new List<Invocation>();

    public static T[] FindObjectsOfType<T>() where T : Component
    {
        // Includes components on inactive objects, unlike Unity's FindObjectsOfType, which leaves
        // them out.
        return Engine.objects.SelectMany(o => o.components.OfType<T>()).ToArray();
    }

    public void InvokeRepeating(string methodName, float time, float repeatRate)
    {
        invocations.Add(new Invocation { method = methodName, next = Time.time + time, rate = repeatRate });
    }

    public void CancelInvoke(string methodName)
    {
        invocations.RemoveAll(i => i.method == methodName);
    }

    public bool IsInvoking(string methodName)
    {
        return invocations.Exists(i => i.method == methodName);
    }

    /// <summary>
    /// Runs each invocation as often as it came due, until the method cancels or restarts it.
    /// </summary>
    internal void RunDueInvokes()
    {
        foreach (Invocation invocation in invocations.ToArray())
        {
            while (invocations.Contains(invocation) && invocation.next <= Time.time)
            {
                invocation.next += invocation.rate;
                Call(invocation.method);
            }
        }
    }

    internal void Call(string methodName)
    {
        GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }
}

public static class Time
{
    public static float time;
    /// <summary>
    /// A fixed frame length, unlike Unity, where deltaTime is measured for each frame.
    /// </summary>
    public static float deltaTime = 0.125f;
}

public static class Application
{
    // A folder with no trailing separator, as the engine gives it.
    public static string persistentDataPath = ".";
}

public static class Debug
{
    public static void Log(object message)
    {
        Console.WriteLine(message);
    }
}

public static class Input
{
    public static bool backButtonLeavesApp;
}

public static class JsonUtility
{
    private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

    public static string ToJson(object obj)
    {
        return JsonSerializer.Serialize(obj, obj.GetType(), options);
    }

    public static T FromJson<T>(string json)
    {
        try
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }
        catch (JsonException e)
        {
            throw new ArgumentException(e.Message, e);
        }
    }
}

public static class Random
{
    private static System.Random generator = new System.Random();

    public static float value => (float)generator.NextDouble();

    public static void InitState(int seed)
    {
        generator = new System.Random(seed);
    }

    public static int Range(int minInclusive, int maxExclusive)
    {
        return generator.Next(minInclusive, maxExclusive);
    }
}

public static class Mathf
{
    public static int RoundToInt(float f)
    {
        return (int)MathF.Round(f);
    }

    public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
    {
        return value.CompareTo(min) < 0 ? min : value.CompareTo(max) > 0 ? max : value;
    }

    public static float Repeat(float t, float length)
    {
        return Clamp(t - MathF.Floor(t / length) * length, 0, length);
    }
}

public struct Rect
{
    public float x, y, width, height;

    public Rect(float x, float y, float width, float height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }
}

public struct Vector2
{
    public float x, y;

    public void Set(float newX, float newY)
    {
        x = newX;
        y = newY;
    }
}

public struct Vector2Int
{
    public int x, y;

    public static Vector2Int zero => new Vector2Int();
}

public struct Keyframe
{
    public float time, value;

    public Keyframe(float time, float value)
    {
        this.time = time;
        this.value = value;
    }
}

/// <summary>
/// Straight lines between the keys, held flat past the first and the last.
/// </summary>
public class AnimationCurve
{
    public Keyframe[] keys;

    public AnimationCurve(params Keyframe[] keys)
    {
        this.keys = keys;
    }

    /// <summary>
    /// Interpolates in straight lines. Unity follows the keys' tangents, which are zero for
    /// Keyframe(time, value), so most values between the keys differ.
    /// </summary>
    public float Evaluate(float time)
    {
        Keyframe previous = keys[0];
        foreach (Keyframe key in keys)
        {
            if (time <= key.time)
            {
                return key.time == previous.time ? key.value : previous.value + (key.value - previous.value) * (time - previous.time) / (key.time - previous.time);
            }
            previous = key;
        }
        return previous.value;
    }
}

public class Sprite
{
}

public class AudioClip
{
    public string name;
}

public class AudioSource : Component
{
    public bool isPlaying;

    public void Stop()
    {
    }

    /// <summary>
    /// Writes the clip's name to the console instead of playing it.
    /// </summary>
    public void PlayOneShot(AudioClip clip)
    {
        Debug.Log(clip.name);
    }
}

public class Animator : Component
{
    public void SetTrigger(string name)
    {
    }
}

public class HideInInspector : Attribute
{
}

public class RangeAttribute : Attribute
{
    public RangeAttribute(float min, float max)
    {
    }
}
