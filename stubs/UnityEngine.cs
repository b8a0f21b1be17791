// Stand-in for the Unity engine: what PeakMoreEmotes and its host call. No frame loop, rendering or physics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets = System.Collections.Generic.Dictionary<string, UnityEngine.Object>;

namespace UnityEngine {
public class Object
{
    public string name; bool destroyed;
    public static implicit operator bool(Object o) { return o != null && !o.destroyed; }
    /// <summary>
    /// Only non-public instance methods are found, so a public Awake or OnDestroy is never called
    /// here; Unity calls them either way.
    /// </summary>
    internal static void Send(object o, string message)
    { o.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(o, null); }
    /// <summary>
    /// Only GameObjects can be copied, and the copy keeps the original name, while Unity clones any
    /// Object and adds (Clone) to the name.
    /// </summary>
    public static T Instantiate<T>(T original) where T : Object { return (T)(Object)Copy(original as GameObject, null); }
    static GameObject Copy(GameObject g, Transform parent)
    {
        var c = new GameObject(g.name); Transform t = c.transform, o = g.transform;
        t.parent = parent; t.SetLocalPositionAndRotation(o.localPosition, o.localRotation); t.localScale = o.localScale;
        foreach (Component k in g.components.Skip(1)) { var n = (Component)k.MemberwiseClone(); n.gameObject = c; c.components.Add(n); }
        foreach (Transform child in o.children) Copy(child.gameObject, t);
        return c;
    }
    /// <summary>
    /// Marks the object and sends OnDestroy at once, while Unity destroys only after the current
    /// Update loop.
    /// </summary>
    public static void Destroy(Object o)
    {
        o.destroyed = true; var g = o as GameObject;
        if (g == null) Send(o, "OnDestroy");
        else foreach (Object c in g.components.Concat<Object>(g.transform.children.Select(t => t.gameObject))) Destroy(c);
    }
}
public class ScriptableObject : Object { public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); } }
public sealed class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    public Transform transform { get { return (Transform)components[0]; } }
    public GameObject(string name) { this.name = name; Add(new Transform()); }
    T Add<T>(T c) where T : Component { c.gameObject = this; c.name = name; components.Add(c); return c; }
    public T AddComponent<T>() where T : Component, new() { T c = Add(new T()); Send(c, "Awake"); return c; }
    public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
}
public class Component : Object
{
    public GameObject gameObject;
    public Transform transform { get { return gameObject.transform; } }
    public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    public T GetComponentInParent<T>() where T : class
    { for (Transform t = transform; t != null; t = t.parent) { T c = t.GetComponent<T>(); if (c != null) return c; } return null; }
    internal IEnumerable<Transform> Tree() { return new[] { transform }.Concat(transform.children.SelectMany(c => c.Tree())); }
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Tree().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray(); }
}
public class MonoBehaviour : Component { }
public sealed class Transform : Component
{
    Transform up; internal readonly List<Transform> children = new List<Transform>();
    public Vector3 localPosition, localScale = new Vector3(1, 1, 1);
    public Quaternion localRotation = Quaternion.identity;
    /// <summary>
    /// Keeps the local position and leaves the child listed under its old parent, while Unity keeps
    /// the world position and moves the child.
    /// </summary>
    public Transform parent { get { return up; } set { up = value; if (up != null) up.children.Add(this); } }
    public Vector3 position { get { return up == null ? localPosition : up.position + up.rotation * localPosition; } }
    public Quaternion rotation {
        get { return up == null ? localRotation : up.rotation * localRotation; }
        set { localRotation = up == null ? value : Quaternion.Inverse(up.rotation) * value; } }
    public void SetLocalPositionAndRotation(Vector3 p, Quaternion r) { localPosition = p; localRotation = r; }
}
public struct Vector2 { public float x, y; public Vector2(float x, float y) { this.x = x; this.y = y; } }
public struct Vector3
{
    public float x, y, z; public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
    public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
    /// <summary>
    /// A zero vector gives NaN here, while Unity returns the zero vector.
    /// </summary>
    public Vector3 normalized { get { return this * (1 / (float)Math.Sqrt(Dot(this, this))); } }
}
public struct Quaternion
{
    public float x, y, z, w; public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static readonly Quaternion identity = new Quaternion(0, 0, 0, 1);
    public static Quaternion operator *(Quaternion a, Quaternion b)
    { return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z); }
    public static Vector3 operator *(Quaternion q, Vector3 v)
    { var u = new Vector3(q.x, q.y, q.z); Vector3 t = Vector3.Cross(u, v) * 2; return v + t * q.w + Vector3.Cross(u, t); }
    public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }
    /// <summary>
    /// Opposite vectors give w = 0 and a zero cross product, so n = 0 and the result is NaN; Unity
    /// returns a half turn about a perpendicular axis instead.
    /// </summary>
    public static Quaternion FromToRotation(Vector3 from, Vector3 to)
    { Vector3 c = Vector3.Cross(from.normalized, to.normalized); float w = 1 + Vector3.Dot(from.normalized, to.normalized);
      float n = (float)Math.Sqrt(Vector3.Dot(c, c) + w * w); return new Quaternion(c.x / n, c.y / n, c.z / n, w / n); }
}
public struct Rect { public Rect(float x, float y, float width, float height) { } }
public struct Color { public float r, g, b, a; public static Color white { get { return new Color { r = 1, g = 1, b = 1, a = 1 }; } } }
public static class Mathf { public static float Min(float a, float b) { return Math.Min(a, b); } }
public static class Input { public static Vector2 mouseScrollDelta; }
public static class Time { public static float time, deltaTime; public static bool inFixedTimeStep; }
public sealed class Texture2D : Object
{
    public readonly int width, height; readonly Color[] pixels;
    public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
    public Color[] GetPixels() { return pixels; }
    public void SetPixels(Color[] colors) { colors.CopyTo(pixels, 0); }
    public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
    public void Apply() { }
}
public sealed class Sprite : Object
{ public Texture2D texture; public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture }; } }
public sealed class AnimationClip : Object
{
    public float length; public bool isHumanMotion;
    public readonly Dictionary<string, Func<float, Quaternion>> bones = new Dictionary<string, Func<float, Quaternion>>();
    public void SampleAnimation(GameObject go, float time)
    { foreach (Transform t in go.transform.Tree()) if (bones.ContainsKey(t.name)) t.localRotation = bones[t.name](time); }
}
public sealed class AssetBundle : Object
{
    public static readonly Dictionary<string, Assets> Contents = new Dictionary<string, Assets>();
    Assets assets;
    public static AssetBundle LoadFromFile(string path)
    { Assets a; return File.Exists(path) && Contents.TryGetValue(path, out a) ? new AssetBundle { assets = a } : null; }
    public T LoadAsset<T>(string name) where T : Object { Object o; assets.TryGetValue(name, out o); return o as T; }
    public T[] LoadAllAssets<T>() where T : Object { return assets.Values.OfType<T>().ToArray(); }
}
public class RuntimeAnimatorController : Object { public AnimationClip[] animationClips; }
public sealed class AnimatorOverrideController : RuntimeAnimatorController
{
    readonly Dictionary<string, AnimationClip> clips;
    public AnimatorOverrideController(RuntimeAnimatorController controller) { clips = controller.animationClips.ToDictionary(c => c.name); }
    public AnimationClip this[string name] { get { AnimationClip c; clips.TryGetValue(name, out c); return c; } set { clips[name] = value; } }
}
public enum HumanBodyBones { Hips, Spine, Chest, Head, LeftUpperArm, LeftLowerArm, LeftHand, RightUpperArm, RightLowerArm,
    RightHand, LeftUpperLeg, LeftLowerLeg, LeftFoot, RightUpperLeg, RightLowerLeg, RightFoot }
public sealed class Animator : Component
{
    public RuntimeAnimatorController runtimeAnimatorController; public float speed = 1; public string state;
    public Playables.PlayableGraph playableGraph;
    readonly HashSet<string> bools = new HashSet<string>();
    public void SetBool(string name, bool value) { if (value) bools.Add(name); else bools.Remove(name); }
    public bool GetBool(string name) { return bools.Contains(name); }
    public void Play(string stateName) { state = stateName; }
    // The humanoid avatar: each bone is the descendant of that name.
    public Transform GetBoneTransform(HumanBodyBones bone) { return Tree().FirstOrDefault(t => t.name == bone.ToString()); }
}
}
namespace UnityEngine.Playables {
public enum DirectorUpdateMode { Manual }
public struct PlayableGraph   // the stand-in evaluates no graph
{ public bool IsValid() { return false; } public void SetTimeUpdateMode(DirectorUpdateMode mode) { } public void Stop() { } }
}
