// Stand-in for the Unity engine (UnityEngine with its AI, Audio, Events, Rendering,
// HighDefinition and SceneManagement parts) and the engine packages the plug-in uses: TextMeshPro
// (TMPro), Netcode for GameObjects (Unity.Netcode), Collections and AI Navigation. It is not the
// engine: it keeps objects, components and transforms with real math, runs the frame loop only
// when Frame.Step is called, renders and plays nothing, keeps the walkable top faces of box
// colliders as its navigation mesh, and carries network messages through an outbox that
// CustomMessagingManager.Deliver hands to the named handler.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace UnityEngine {
public class Object {
    static int nextId;
    int id = ++nextId;
    internal bool destroyed;
    public string name { get; set; } = "";
    public int GetInstanceID() => id;
    public override string ToString() => name;
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => id;
    // A destroyed object compares equal to null, as the engine's objects do.
    public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (a is null ? b.destroyed : b is null && a.destroyed);
    public static bool operator !=(Object a, Object b) => !(a == b);
    internal virtual void Dispose() { destroyed = true; }
    public static void Destroy(Object obj, float t = 0) {
        if (obj is null) return;
        // Destroy with no delay disposes the object at once, sending OnDestroy and making it equal
        // null on the very next line; Unity defers destruction until the end of the current
        // frame's update loop.
        if (t > 0) Frame.delayed.Add((Time.time + t, obj)); else obj.Dispose();
    }
    public static void DontDestroyOnLoad(Object target) {
        var go = target as GameObject ?? (target as Component)?.gameObject;
        // For a child object, the root of its hierarchy is kept across scene loads; Unity acts
        // only on root objects and warns for a child.
        if (go != null) go.transform.root.gameObject.sceneRef = SceneManager.persistent;
    }
    public static T Instantiate<T>(T original) where T : Object {
        // A shallow member copy: a copied GameObject shares its transform and component list with
        // the original and is not listed among the roots or components that FindObjectsOfType
        // searches; Unity clones the whole hierarchy with new components.
        var copy = (T)original.MemberwiseClone();
        copy.id = ++nextId; copy.destroyed = false;
        return copy;
    }
    public static T FindObjectOfType<T>(bool includeInactive = false) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();
    public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object =>
        Component.all.Where(c => !c.destroyed && (includeInactive || c.gameObject.activeInHierarchy)).OfType<T>().ToArray();
}

public class ScriptableObject : Object {
    /// <summary>
    /// Only the constructor runs; Unity also sends Awake and OnEnable to a newly created
    /// ScriptableObject.
    /// </summary>
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
}

public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube }

public sealed class GameObject : Object {
    internal static readonly List<GameObject> roots = new();
    internal readonly List<Component> components = new();
    internal Scene sceneRef;
    bool active = true;
    public Transform transform { get; }
    public int layer { get; set; }
    /// <summary>
    /// Any string is accepted as a tag here; Unity throws when a tag is set that the project does
    /// not define.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    public GameObject(string name) {
        this.name = name; sceneRef = SceneManager.active;
        transform = new Transform(); transform.Attach(this); roots.Add(this);
    }
    public Scene scene => transform.root.gameObject.sceneRef;
    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    /// <summary>
    /// Only the flag changes and no OnEnable or OnDisable is sent; AddComponent has already sent
    /// Awake even on an inactive object, whereas Unity holds Awake until the object is activated.
    /// </summary>
    public void SetActive(bool value) { active = value; }
    public T AddComponent<T>() where T : Component {
        var component = (T)Activator.CreateInstance(typeof(T), true);
        component.Attach(this);
        // Awake runs at once, as the engine runs it for a component added to an active object.
        (component as MonoBehaviour)?.Send("Awake");
        return component;
    }
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    /// <summary>
    /// An undefined tag gives an empty array here; Unity throws for a tag the project does not
    /// define.
    /// </summary>
    public static GameObject[] FindGameObjectsWithTag(string tag) =>
        Component.all.OfType<Transform>().Select(t => t.gameObject).Where(g => !g.destroyed && g.activeInHierarchy && g.tag == tag).ToArray();
    public static GameObject CreatePrimitive(PrimitiveType type) {
        var go = new GameObject(type.ToString());
        go.AddComponent<MeshFilter>().sharedMesh = Primitives.Get(type);
        // No material is set on the renderer, unlike Unity, which gives a primitive its default
        // material.
        go.AddComponent<MeshRenderer>();
        if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
        else if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
        else go.AddComponent<CapsuleCollider>();
        return go;
    }
    internal override void Dispose() {
        if (destroyed) return;
        foreach (var child in transform.children.ToArray()) child.gameObject.Dispose();
        foreach (var component in components.ToArray()) component.Dispose();
        destroyed = true;
        if (transform.parent != null) transform.parent.children.Remove(transform); else roots.Remove(this);
    }
}

public class Component : Object {
    internal static readonly List<Component> all = new();
    public GameObject gameObject { get; private set; }
    public Transform transform => gameObject.transform;
    internal void Attach(GameObject owner) { gameObject = owner; name = owner.name; owner.components.Add(this); all.Add(this); }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    internal override void Dispose() {
        if (destroyed) return;
        // Only OnDestroy is sent; Unity first sends OnDisable to an enabled behaviour on an active
        // object.
        if (this is MonoBehaviour behaviour) { behaviour.StopAllCoroutines(); behaviour.Send("OnDestroy"); }
        destroyed = true;
        gameObject.components.Remove(this);
    }
}

public class Behaviour : Component {
    /// <summary>
    /// A plain flag: changing it sends no OnEnable or OnDisable, unlike Unity, though Frame.Step
    /// skips a disabled behaviour as Unity does.
    /// </summary>
    public bool enabled { get; set; } = true;
}

public sealed class Coroutine {
    internal MonoBehaviour owner; internal IEnumerator routine; internal int frame;
}

public class MonoBehaviour : Behaviour {
    static readonly Dictionary<(Type, string), MethodInfo> messages = new();
    internal bool started;
    internal void Send(string message) {
        var key = (GetType(), message);
        if (!messages.TryGetValue(key, out var method)) {
            for (var type = GetType(); method == null && type != null; type = type.BaseType)
                method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            messages[key] = method;
        }
        // The engine logs an exception thrown by a message and goes on with the frame.
        try { method?.Invoke(this, null); }
        catch (TargetInvocationException error) { Console.WriteLine("[Error  :     Unity] " + error.InnerException); }
    }
    public Coroutine StartCoroutine(IEnumerator routine) {
        var coroutine = new Coroutine { owner = this, routine = routine, frame = Frame.count };
        // The routine runs at once up to its first yield, then resumes once a frame.
        if (routine.MoveNext()) Frame.coroutines.Add(coroutine);
        return coroutine;
    }
    public void StopAllCoroutines() { Frame.coroutines.RemoveAll(c => c.owner == this); }
}

/// <summary>The engine's frame loop, run one frame per Step; a stand-in member for the host.</summary>
public static class Frame {
    internal static readonly List<(float time, Object target)> delayed = new();
    internal static readonly List<Coroutine> coroutines = new();
    internal static int count;
    public static void Step(float deltaTime = 1f / 60f) {
        count++;
        Time.deltaTime = deltaTime; Time.time += deltaTime; Time.unscaledTime += deltaTime;
        Component.all.RemoveAll(c => c.destroyed);
        // Only Start and Update are sent; FixedUpdate and LateUpdate, which Unity also calls every
        // frame, never run here.
        foreach (var behaviour in Component.all.OfType<MonoBehaviour>().ToArray()) {
            if (behaviour.destroyed || !behaviour.enabled || !behaviour.gameObject.activeInHierarchy) continue;
            if (!behaviour.started) { behaviour.started = true; behaviour.Send("Start"); }
            if (!behaviour.destroyed) behaviour.Send("Update");
        }
        foreach (var coroutine in coroutines.ToArray())
            if (coroutine.frame < count && coroutines.Contains(coroutine) && !coroutine.routine.MoveNext()) coroutines.Remove(coroutine);
        foreach (var entry in delayed.Where(e => e.time <= Time.time).ToArray()) { delayed.Remove(entry); entry.target.Dispose(); }
    }
}

public static class Time {
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static float unscaledTime { get; internal set; }
}

public class Transform : Component {
    internal readonly List<Transform> children = new();
    Transform parentRef;
    internal Transform() { }
    public Transform parent => parentRef;
    internal Transform root => parentRef == null ? this : parentRef.root;
    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;
    Vector3 lossyScale => parentRef == null ? localScale : Vector3.Scale(parentRef.lossyScale, localScale);
    public Vector3 position {
        get => parentRef == null ? localPosition : parentRef.TransformPoint(localPosition);
        set => localPosition = parentRef == null ? value : parentRef.InverseTransformPoint(value);
    }
    public Quaternion rotation {
        get => parentRef == null ? localRotation : parentRef.rotation * localRotation;
        set => localRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value;
    }
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    internal Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);
    internal Vector3 InverseTransformPoint(Vector3 point) => Vector3.Scale(Inverse(lossyScale), Quaternion.Inverse(rotation) * (point - position));
    static Vector3 Inverse(Vector3 v) => new(v.x == 0 ? 0 : 1 / v.x, v.y == 0 ? 0 : 1 / v.y, v.z == 0 ? 0 : 1 / v.z);
    public void SetParent(Transform newParent, bool worldPositionStays = true) {
        Vector3 worldPosition = position, worldScale = lossyScale; Quaternion worldRotation = rotation;
        if (parentRef != null) parentRef.children.Remove(this); else GameObject.roots.Remove(gameObject);
        parentRef = newParent;
        if (newParent != null) newParent.children.Add(this); else GameObject.roots.Add(gameObject);
        if (!worldPositionStays) return;
        position = worldPosition; rotation = worldRotation;
        localScale = newParent == null ? worldScale : Vector3.Scale(worldScale, Inverse(newParent.lossyScale));
    }
    public int GetSiblingIndex() => parentRef == null ? GameObject.roots.IndexOf(gameObject) : parentRef.children.IndexOf(this);
}

public struct Vector2 {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 operator *(Vector2 v, float f) => new(v.x * f, v.y * f);
}

public struct Vector3 : IEquatable<Vector3> {
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => new(0, 0, 0);
    public static Vector3 one => new(1, 1, 1);
    public static Vector3 up => new(0, 1, 0);
    public static Vector3 down => new(0, -1, 0);
    public static Vector3 forward => new(0, 0, 1);
    public static Vector3 back => new(0, 0, -1);
    public static Vector3 right => new(1, 0, 0);
    public static Vector3 left => new(-1, 0, 0);
    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => (float)Math.Sqrt(sqrMagnitude);
    public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
    public static Vector3 operator *(float f, Vector3 a) => a * f;
    public static Vector3 operator /(Vector3 a, float f) => new(a.x / f, a.y / f, a.z / f);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public bool Equals(Vector3 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
    public override bool Equals(object other) => other is Vector3 v && Equals(v);
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
}

public struct Quaternion {
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Quaternion identity => new(0, 0, 0, 1);
    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    public static Vector3 operator *(Quaternion q, Vector3 v) {
        var u = new Vector3(q.x, q.y, q.z);
        var t = Vector3.Cross(u, v) * 2;
        return v + t * q.w + Vector3.Cross(u, t);
    }
    public static Quaternion AngleAxis(float angle, Vector3 axis) {
        var n = axis.normalized; double half = angle * Math.PI / 360; float s = (float)Math.Sin(half);
        return n == Vector3.zero ? identity : new(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
    }
    // The engine turns about Z first, then X, then Y.
    public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
    public static Quaternion Inverse(Quaternion q) { float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w; return new(-q.x / n, -q.y / n, -q.z / n, q.w / n); }
    public static Quaternion FromToRotation(Vector3 from, Vector3 to) {
        Vector3 a = from.normalized, b = to.normalized; float dot = Vector3.Dot(a, b);
        if (dot < -0.999999f) {
            var axis = Vector3.Cross(Vector3.right, a); if (axis.sqrMagnitude < 1e-6f) axis = Vector3.Cross(Vector3.up, a);
            return AngleAxis(180, axis);
        }
        var c = Vector3.Cross(a, b);
        return Normalize(new(c.x, c.y, c.z, 1 + dot));
    }
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
        var f = forward.normalized; if (f == Vector3.zero) return identity;
        var r = Vector3.Cross(upwards, f).normalized;
        if (r == Vector3.zero) return FromToRotation(Vector3.forward, f);
        var u = Vector3.Cross(f, r);
        // The rotation matrix has the columns r, u and f.
        float trace = r.x + u.y + f.z;
        if (trace > 0) { float s = (float)Math.Sqrt(trace + 1) * 2; return Normalize(new((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4)); }
        if (r.x > u.y && r.x > f.z) { float s = (float)Math.Sqrt(1 + r.x - u.y - f.z) * 2; return Normalize(new(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s)); }
        if (u.y > f.z) { float s = (float)Math.Sqrt(1 + u.y - r.x - f.z) * 2; return Normalize(new((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s)); }
        { float s = (float)Math.Sqrt(1 + f.z - r.x - u.y) * 2; return Normalize(new((f.x + r.z) / s, (f.y + u.z) / s, s / 4, (r.y - u.x) / s)); }
    }
    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
    static Quaternion Normalize(Quaternion q) { float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w); return new(q.x / n, q.y / n, q.z / n, q.w / n); }
}

public struct Matrix4x4 {
    public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23;
    public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) {
        Vector3 x = q * Vector3.right * s.x, y = q * Vector3.up * s.y, z = q * Vector3.forward * s.z;
        return new Matrix4x4 { m00 = x.x, m10 = x.y, m20 = x.z, m01 = y.x, m11 = y.y, m21 = y.z, m02 = z.x, m12 = z.y, m22 = z.z, m03 = pos.x, m13 = pos.y, m23 = pos.z };
    }
    public Vector3 MultiplyPoint3x4(Vector3 v) => MultiplyVector(v) + new Vector3(m03, m13, m23);
    public Vector3 MultiplyVector(Vector3 v) => new(m00 * v.x + m01 * v.y + m02 * v.z, m10 * v.x + m11 * v.y + m12 * v.z, m20 * v.x + m21 * v.y + m22 * v.z);
    // Normals turn with the cofactor matrix (the inverse transpose times the determinant).
    internal Vector3 MultiplyNormal(Vector3 n) => new Vector3(
        (m11 * m22 - m12 * m21) * n.x + (m12 * m20 - m10 * m22) * n.y + (m10 * m21 - m11 * m20) * n.z,
        (m02 * m21 - m01 * m22) * n.x + (m00 * m22 - m02 * m20) * n.y + (m01 * m20 - m00 * m21) * n.z,
        (m01 * m12 - m02 * m11) * n.x + (m02 * m10 - m00 * m12) * n.y + (m00 * m11 - m01 * m10) * n.z).normalized;
}

public struct Color {
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new(1, 1, 1);
    public static Color black => new(0, 0, 0);
    public static Color red => new(1, 0, 0);
    public static Color cyan => new(0, 1, 1);
    public static Color yellow => new(1, 0.92156863f, 0.015686275f);
    public float grayscale => 0.299f * r + 0.587f * g + 0.114f * b;
    public static Color operator *(Color c, float f) => new(c.r * f, c.g * f, c.b * f, c.a * f);
    public static Color Lerp(Color a, Color b, float t) { t = Mathf.Clamp01(t); return new(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t); }
    public static implicit operator Color32(Color c) => new(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));
    static byte Byte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255);
}

public struct Color32 {
    public byte r, g, b, a;
    public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
}

public static class Mathf {
    public const float PI = (float)Math.PI;
    public static float Sin(float f) => (float)Math.Sin(f);
    public static float Cos(float f) => (float)Math.Cos(f);
    public static float Abs(float f) => Math.Abs(f);
    public static float Sqrt(float f) => (float)Math.Sqrt(f);
    public static int Max(int a, int b) => Math.Max(a, b);
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    internal static float Clamp01(float f) => f < 0 ? 0 : f > 1 ? 1 : f;
    public static float MoveTowards(float current, float target, float maxDelta) =>
        Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    static readonly int[] permutation = Enumerable.Range(0, 256).OrderBy(i => (i * 151 + 17) % 256 ^ (i * 37 % 256)).ToArray();
    static float Gradient(int hash, float x, float y) { switch (hash & 3) { case 0: return x + y; case 1: return -x + y; case 2: return x - y; default: return -x - y; } }
    static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);
    /// <summary>Two-dimensional gradient noise, in 0..1.</summary>
    public static float PerlinNoise(float x, float y) {
        int xi = (int)Math.Floor(x) & 255, yi = (int)Math.Floor(y) & 255;
        float xf = x - (float)Math.Floor(x), yf = y - (float)Math.Floor(y), u = Fade(xf), v = Fade(yf);
        int Hash(int i, int j) => permutation[(permutation[(i & 255)] + j) & 255];
        float a = Gradient(Hash(xi, yi), xf, yf), b = Gradient(Hash(xi + 1, yi), xf - 1, yf);
        float c = Gradient(Hash(xi, yi + 1), xf, yf - 1), d = Gradient(Hash(xi + 1, yi + 1), xf - 1, yf - 1);
        float value = (a + (b - a) * u) + ((c + (d - c) * u) - (a + (b - a) * u)) * v;
        return Clamp01(value * 0.5f + 0.5f);
    }
}

public struct CombineInstance { public Mesh mesh; public Matrix4x4 transform; }

public sealed class Mesh : Object {
    Vector3[] vertexArray = new Vector3[0], normalArray = new Vector3[0]; Vector2[] uvArray = new Vector2[0]; int[] triangleArray = new int[0];
    public IndexFormat indexFormat { get; set; }
    public Vector3[] vertices { get => (Vector3[])vertexArray.Clone(); set => vertexArray = (Vector3[])value.Clone(); }
    public Vector3[] normals { get => (Vector3[])normalArray.Clone(); set => normalArray = (Vector3[])value.Clone(); }
    public Vector2[] uv { get => (Vector2[])uvArray.Clone(); set => uvArray = (Vector2[])value.Clone(); }
    /// <summary>
    /// Triangle indices are stored unchecked and no vertex limit is tied to the 16-bit index
    /// format, so a mesh that Unity would reject with an error is kept as given.
    /// </summary>
    public int[] triangles { get => (int[])triangleArray.Clone(); set => triangleArray = (int[])value.Clone(); }
    public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) {
        var v = new List<Vector3>(); var n = new List<Vector3>(); var u = new List<Vector2>(); var t = new List<int>();
        foreach (var part in combine) {
            int offset = v.Count; var m = part.transform;
            v.AddRange(part.mesh.vertexArray.Select(p => useMatrices ? m.MultiplyPoint3x4(p) : p));
            n.AddRange(part.mesh.normalArray.Select(p => useMatrices ? m.MultiplyNormal(p) : p));
            u.AddRange(part.mesh.uvArray);
            t.AddRange(part.mesh.triangleArray.Select(i => i + offset));
        }
        vertexArray = v.ToArray(); normalArray = n.ToArray(); uvArray = u.ToArray(); triangleArray = t.ToArray();
    }
    // Bounds are worked out by the renderer, which this stand-in does not have.
    public void RecalculateBounds() { }
    public void RecalculateNormals() {
        var sums = new Vector3[vertexArray.Length];
        for (int i = 0; i + 2 < triangleArray.Length; i += 3) {
            int a = triangleArray[i], b = triangleArray[i + 1], c = triangleArray[i + 2];
            var face = Vector3.Cross(vertexArray[b] - vertexArray[a], vertexArray[c] - vertexArray[a]);
            sums[a] += face; sums[b] += face; sums[c] += face;
        }
        normalArray = sums.Select(s => s.normalized).ToArray();
    }
}

static class Primitives {
    static readonly Dictionary<PrimitiveType, Mesh> meshes = new();
    internal static Mesh Get(PrimitiveType type) {
        if (meshes.TryGetValue(type, out var mesh)) return mesh;
        mesh = type == PrimitiveType.Cube ? Cube() : Lathe(type);
        mesh.name = type.ToString(); meshes[type] = mesh; return mesh;
    }
    // A unit cube: four vertices for each of the six faces, with their own normals and UVs.
    static Mesh Cube() {
        var v = new List<Vector3>(); var n = new List<Vector3>(); var u = new List<Vector2>(); var t = new List<int>();
        foreach (var normal in new[] { Vector3.forward, Vector3.back, Vector3.up, Vector3.down, Vector3.right, Vector3.left }) {
            var side = Math.Abs(normal.y) > 0 ? Vector3.right : Vector3.Cross(Vector3.up, normal);
            var up = Vector3.Cross(normal, side); int start = v.Count;
            foreach (var (s, w) in new[] { (-1, -1), (1, -1), (1, 1), (-1, 1) }) {
                v.Add((normal + side * s + up * w) * 0.5f); n.Add(normal); u.Add(new Vector2((s + 1) / 2, (w + 1) / 2));
            }
            t.AddRange(new[] { start, start + 2, start + 1, start, start + 3, start + 2 });
        }
        return new Mesh { vertices = v.ToArray(), normals = n.ToArray(), uv = u.ToArray(), triangles = t.ToArray() };
    }
    // Sphere (diameter 1), capsule and cylinder (height 2, radius 0.5) as rings turned about Y.
    static Mesh Lathe(PrimitiveType type) {
        var rings = new List<(float radius, float y, Vector2 normal)>();
        if (type == PrimitiveType.Cylinder)
            rings.AddRange(new[] { (0f, -1f, new Vector2(0, -1)), (.5f, -1f, new Vector2(0, -1)), (.5f, -1f, new Vector2(1, 0)), (.5f, 1f, new Vector2(1, 0)), (.5f, 1f, new Vector2(0, 1)), (0f, 1f, new Vector2(0, 1)) });
        else for (int i = 0; i <= 8; i++) {
            float angle = -Mathf.PI / 2 + i * Mathf.PI / 8, radius = .5f * Mathf.Cos(angle), y = .5f * Mathf.Sin(angle);
            var normal = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            // The capsule's two half spheres sit 0.5 below and above the centre.
            if (type == PrimitiveType.Sphere) rings.Add((radius, y, normal));
            if (type == PrimitiveType.Capsule && i <= 4) rings.Add((radius, y - .5f, normal));
            if (type == PrimitiveType.Capsule && i >= 4) rings.Add((radius, y + .5f, normal));
        }
        const int segments = 16;
        var v = new List<Vector3>(); var n = new List<Vector3>(); var u = new List<Vector2>(); var t = new List<int>();
        for (int r = 0; r < rings.Count; r++)
            for (int s = 0; s <= segments; s++) {
                float a = s * 2 * Mathf.PI / segments, c = Mathf.Cos(a), d = Mathf.Sin(a);
                v.Add(new Vector3(rings[r].radius * c, rings[r].y, rings[r].radius * d));
                n.Add(new Vector3(rings[r].normal.x * c, rings[r].normal.y, rings[r].normal.x * d).normalized);
                u.Add(new Vector2(s / (float)segments, r / (float)(rings.Count - 1)));
            }
        for (int r = 0; r + 1 < rings.Count; r++)
            for (int s = 0; s < segments; s++) {
                int a = r * (segments + 1) + s, b = a + segments + 1;
                t.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
            }
        return new Mesh { vertices = v.ToArray(), normals = n.ToArray(), uv = u.ToArray(), triangles = t.ToArray() };
    }
}

public sealed class MeshFilter : Component { public Mesh sharedMesh { get; set; } }
public class Renderer : Component {
    public bool enabled { get; set; } = true;
    public Material sharedMaterial { get; set; }
    public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
}
public sealed class MeshRenderer : Renderer { }
public class Collider : Component { public bool enabled { get; set; } = true; }
public sealed class BoxCollider : Collider {
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = Vector3.one;
}
public sealed class SphereCollider : Collider { }
public sealed class CapsuleCollider : Collider { }

public static class Physics {
    // Transforms here are always current, so there is nothing to sync.
    public static void SyncTransforms() { }
}

public static class LayerMask {
    static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "Player", "Water", "UI", "Props", "HelmetVisor", "Room", "InteractableObject", "Foliage", "Colliders", "PhysicsObject", "Triggers", "MapRadar", "NavigationSurface", "Enemies" };
    /// <summary>
    /// Layer names and numbers are a fixed table here; Unity reads them from the project's tag and
    /// layer settings. An unknown name gives -1 in both.
    /// </summary>
    public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
}

public sealed class Shader : Object {
    /// <summary>
    /// A shader of any name is made on request; Unity returns null when no shader has that name.
    /// </summary>
    public static Shader Find(string name) => new Shader { name = name };
}

public class Material : Object {
    readonly Dictionary<string, object> properties = new();
    /// <summary>
    /// The shader argument is dropped and the material keeps only the values set on it; a Unity
    /// material holds its shader.
    /// </summary>
    public Material(Shader shader) { }
    public void SetColor(string property, Color value) { properties[property] = value; }
    public void SetFloat(string property, float value) { properties[property] = value; }
    public void SetTexture(string property, Texture value) { properties[property] = value; }
    public Texture GetTexture(string property) => properties.TryGetValue(property, out var value) ? value as Texture : null;
    // Shader keywords choose the renderer's variant, which the stand-in does not have.
    public void EnableKeyword(string keyword) { }
}

public enum TextureFormat { RGBA32 = 4 }
public enum TextureWrapMode { Repeat, Clamp }
public enum FilterMode { Point, Bilinear, Trilinear }

public class Texture : Object {
    public int width { get; internal set; }
    public int height { get; internal set; }
    public TextureWrapMode wrapMode { get; set; }
    public FilterMode filterMode { get; set; }
    public int anisoLevel { get; set; }
}

public sealed class Texture2D : Texture {
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear = false) { this.width = width; this.height = height; }
    // The pixels are the renderer's business; only their count is checked.
    public void SetPixels32(Color32[] colors) { if (colors.Length != width * height) throw new ArgumentException("SetPixels32: wrong pixel count"); }
    public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
}

public static class ImageConversion {
    /// <summary>Reads a PNG's size from its header; the pixels are the renderer's business.</summary>
    public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable) {
        byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        // Only a PNG header is read and no pixels are decoded; Unity's LoadImage also accepts JPG
        // data and fills the texture with the decoded pixels.
        if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(signature) || System.Text.Encoding.ASCII.GetString(data, 12, 4) != "IHDR") return false;
        int Read(int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
        tex.width = Read(16); tex.height = Read(20);
        return tex.width > 0 && tex.height > 0;
    }
}

public sealed class AudioClip : Object {
    float[] data; int channels, frequency;
    public float length => data.Length / (float)channels / frequency;
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
        new AudioClip { name = name, data = new float[lengthSamples * channels], channels = channels, frequency = frequency };
    public bool SetData(float[] samples, int offsetSamples) {
        if (offsetSamples < 0 || offsetSamples * channels + samples.Length > data.Length) return false;
        Array.Copy(samples, 0, data, offsetSamples * channels, samples.Length); return true;
    }
}

public enum AudioRolloffMode { Logarithmic, Linear, Custom }

public sealed class AudioSource : Behaviour {
    public AudioClip clip { get; set; }
    public bool loop { get; set; }
    public bool playOnAwake { get; set; } = true;
    public float spatialBlend { get; set; }
    public float volume { get; set; } = 1;
    public int priority { get; set; } = 128;
    public float minDistance { get; set; } = 1;
    public float maxDistance { get; set; } = 500;
    public AudioRolloffMode rolloffMode { get; set; }
    public AudioMixerGroup outputAudioMixerGroup { get; set; }
    // Sound goes to the audio device, which the stand-in does not have.
    public void Play() { }
}

public enum LightType { Spot, Directional, Point }
public enum LightShadows { None, Hard, Soft }
public sealed class Light : Behaviour {
    public LightType type { get; set; }
    public Color color { get; set; } = Color.white;
    public float range { get; set; } = 10;
    public LightShadows shadows { get; set; }
}

public sealed class Sprite : Object { }

public sealed class RectTransform : Component { public Vector2 sizeDelta { get; set; } }
}

namespace UnityEngine.Audio {
public sealed class AudioMixerGroup : Object { }
}

namespace UnityEngine.Events {
public delegate void UnityAction<T0>(T0 arg0);
public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
public class UnityEvent<T0> {
    readonly List<UnityAction<T0>> listeners = new();
    public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
    public void Invoke(T0 arg0) { foreach (var call in listeners.ToArray()) call(arg0); }
}
}

namespace UnityEngine.Rendering {
public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine.Rendering.HighDefinition {
public enum LightUnit { Lumen, Candela, Lux, Nits, Ev100 }
public sealed class HDAdditionalLightData : MonoBehaviour {
    // Light intensity is the renderer's business.
    public void SetIntensity(float intensity, LightUnit unit) { }
}
}

namespace UnityEngine.SceneManagement {
public struct Scene {
    internal readonly int handle;
    public string name { get; }
    internal Scene(string name, int handle) { this.name = name; this.handle = handle; }
}
public enum LoadSceneMode { Single, Additive }
public static class SceneManager {
    static int handles;
    internal static readonly Scene persistent = new("DontDestroyOnLoad", -1);
    internal static Scene active = new("Init", ++handles);
    public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
    /// <summary>Replaces the scene: every object not kept with DontDestroyOnLoad is destroyed.</summary>
    public static void LoadScene(string sceneName) {
        // The scene is swapped at once and sceneLoaded is raised before LoadScene returns; Unity
        // completes the load in the next frame and refuses a scene name not in the build, which is
        // accepted here.
        foreach (var root in GameObject.roots.ToArray()) if (root.sceneRef.handle != persistent.handle) root.Dispose();
        active = new Scene(sceneName, ++handles);
        sceneLoaded?.Invoke(active, LoadSceneMode.Single);
    }
    /// <summary>
    /// The root of the given object's hierarchy is moved; Unity moves only root objects.
    /// </summary>
    public static void MoveGameObjectToScene(GameObject go, Scene scene) { go.transform.root.gameObject.sceneRef = scene; }
}
}

namespace UnityEngine.AI {
public struct NavMeshHit { public Vector3 position; }
public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
public sealed class NavMeshPath { public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid; }
public struct NavMeshBuildSettings { public int agentTypeID; }
public enum NavMeshCollectGeometry { RenderMeshes, PhysicsColliders }
public static class NavMesh {
    public const int AllAreas = -1;
    // Each baked surface keeps walkable rectangles: a corner and its two edges, in world space.
    internal static readonly Dictionary<object, List<(Vector3 corner, Vector3 along, Vector3 across)>> surfaces = new();
    /// <summary>
    /// A fixed count of one agent type; Unity returns the number of agent types set up in the
    /// project.
    /// </summary>
    public static int GetSettingsCount() => 1;
    public static NavMeshBuildSettings GetSettingsByIndex(int index) => new NavMeshBuildSettings { agentTypeID = index };
    public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask) {
        hit = default; float best = float.MaxValue;
        // The area mask is ignored and every baked face of every surface is searched; Unity
        // samples only the areas in the mask.
        foreach (var face in surfaces.Values.SelectMany(f => f)) {
            var d = sourcePosition - face.corner;
            float u = Mathf.Clamp01(Vector3.Dot(d, face.along) / face.along.sqrMagnitude), v = Mathf.Clamp01(Vector3.Dot(d, face.across) / face.across.sqrMagnitude);
            var point = face.corner + face.along * u + face.across * v; float distance = Vector3.Distance(point, sourcePosition);
            if (distance < best) { best = distance; hit.position = point; }
        }
        return best <= maxDistance;
    }
    /// <summary>A path is complete when both ends lie on the kept walkable area.</summary>
    public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path) {
        // Only the two ends are tested, not whether the floor joins them, so ends on separate
        // floors still give PathComplete; Unity searches the mesh and reports a partial path when
        // the target cannot be reached.
        bool complete = SamplePosition(sourcePosition, out _, 0.01f, areaMask) && SamplePosition(targetPosition, out _, 0.01f, areaMask);
        path.status = complete ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
        return complete;
    }
}
}

namespace Unity.AI.Navigation {
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
public enum CollectObjects { All, Volume, Children }
public sealed class NavMeshSurface : MonoBehaviour {
    public int agentTypeID { get; set; }
    public CollectObjects collectObjects { get; set; }
    public NavMeshCollectGeometry useGeometry { get; set; }
    /// <summary>Keeps the upward faces of the enabled box colliders it collects as walkable area.</summary>
    public void BuildNavMesh() {
        IEnumerable<BoxCollider> Children(Transform t) => t.gameObject.GetComponents<BoxCollider>().Concat(t.children.SelectMany(Children));
        // Only box colliders are collected, whatever useGeometry says, and Volume collects the
        // same as All; Unity builds from render meshes or any collider type and limits Volume to
        // the surface's box.
        var boxes = (collectObjects == CollectObjects.Children ? Children(transform) : FindObjectsOfType<BoxCollider>())
            .Where(b => b.enabled && b.gameObject.activeInHierarchy);
        var faces = new List<(Vector3, Vector3, Vector3)>();
        foreach (var box in boxes) {
            var t = box.transform; Vector3 c = box.center, h = box.size * 0.5f;
            foreach (var axis in new[] { Vector3.up, Vector3.down, Vector3.right, Vector3.left, Vector3.forward, Vector3.back }) {
                var side = Math.Abs(axis.y) > 0 ? Vector3.right : Vector3.up; var other = Vector3.Cross(axis, side);
                Vector3 Corner(float s, float o) => t.TransformPoint(c + Vector3.Scale(axis + side * s + other * o, h));
                Vector3 corner = Corner(-1, -1), along = Corner(1, -1) - corner, across = Corner(-1, 1) - corner;
                // A face counts as walkable floor when its outward normal leans less than 45 degrees.
                if ((t.rotation * axis).y >= 0.7071f) faces.Add((corner, along, across));
            }
        }
        NavMesh.surfaces[this] = faces;
    }
    public void RemoveData() { NavMesh.surfaces.Remove(this); }
    void OnDestroy() { RemoveData(); }
}
}

namespace Unity.Collections {
public enum Allocator { Invalid, None, Temp, TempJob, Persistent }
}

namespace Unity.Netcode {
using UnityEngine;
using Unity.Collections;
public enum NetworkDelivery { Unreliable, UnreliableSequenced, Reliable, ReliableSequenced, ReliableFragmentedSequenced }
public struct NetworkObjectReference { }
public struct NetworkTime {
    public double Time { get; }
    internal NetworkTime(double time) { Time = time; }
}

public class NetworkBehaviour : MonoBehaviour {
    public bool IsServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
}

/// <summary>The session: set IsListening, IsServer and LocalClientId to play a host or a client.</summary>
public sealed class NetworkManager : MonoBehaviour {
    public const ulong ServerClientId = 0;
    public static NetworkManager Singleton { get; private set; }
    public bool IsListening { get; set; }
    public bool IsServer { get; set; }
    public ulong LocalClientId { get; set; }
    public List<ulong> ConnectedClientsIds { get; } = new();
    public NetworkTime ServerTime => new(Time.time);
    public CustomMessagingManager CustomMessagingManager { get; private set; }
    void Awake() { Singleton = this; CustomMessagingManager = new CustomMessagingManager(this); }
}

public sealed class NamedMessage { public string Name; public ulong Sender, Target; public byte[] Data; }

public sealed class CustomMessagingManager {
    public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);
    readonly NetworkManager network;
    readonly Dictionary<string, HandleNamedMessageDelegate> handlers = new();
    /// <summary>Messages sent and not yet delivered: a stand-in member for the host.</summary>
    public List<NamedMessage> Outbox { get; } = new();
    internal CustomMessagingManager(NetworkManager network) { this.network = network; }
    public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback) { handlers[name] = callback; }
    public void UnregisterNamedMessageHandler(string name) { handlers.Remove(name); }
    public void SendNamedMessage(string messageName, ulong clientId, FastBufferWriter messageStream, NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced) {
        // The message is only queued, and nothing reaches a handler until the host calls Deliver;
        // the delivery mode is ignored, unlike Netcode, which sends over the transport with the
        // chosen guarantees.
        Outbox.Add(new NamedMessage { Name = messageName, Sender = network.LocalClientId, Target = clientId, Data = messageStream.ToArray() });
    }
    /// <summary>Hands a message to the handler registered under its name, as its receiver would: a stand-in member.</summary>
    public bool Deliver(NamedMessage message) {
        Outbox.Remove(message);
        if (!handlers.TryGetValue(message.Name, out var handler)) return false;
        handler(message.Sender, new FastBufferReader(message.Data));
        return true;
    }
}

public sealed class FastBufferWriter : IDisposable {
    readonly MemoryStream stream = new();
    /// <summary>
    /// The size and allocator are ignored and the stream grows as needed; Netcode's writer has a
    /// fixed capacity, and its WriteBytesSafe throws when a write would pass it.
    /// </summary>
    public FastBufferWriter(int size, Allocator allocator) { }
    public int Length => (int)stream.Length;
    public void WriteBytesSafe(byte[] value, int size = -1, int offset = 0) { stream.Write(value, offset, size < 0 ? value.Length : size); }
    public byte[] ToArray() => stream.ToArray();
    public void Dispose() { stream.Dispose(); }
}

public sealed class FastBufferReader {
    readonly byte[] data;
    internal FastBufferReader(byte[] data) { this.data = data; }
    public int Length => data.Length;
    public int Position { get; private set; }
    public void ReadBytesSafe(ref byte[] value, int size, int offset = 0) {
        if (Position + size > data.Length) throw new OverflowException("Reading past the end of the buffer");
        Array.Copy(data, Position, value, offset, size); Position += size;
    }
}
}

namespace TMPro {
using UnityEngine;
public enum TextAlignmentOptions { Center = 514 }
public sealed class TMP_FontAsset : ScriptableObject { }
public class TMP_Text : MonoBehaviour {
    RectTransform rect;
    public TMP_FontAsset font { get; set; }
    public string text { get; set; } = "";
    public float fontSize { get; set; } = 36;
    public Color color { get; set; } = Color.white;
    public TextAlignmentOptions alignment { get; set; }
    public bool enableWordWrapping { get; set; } = true;
    public bool enableAutoSizing { get; set; }
    public float fontSizeMin { get; set; }
    public float fontSizeMax { get; set; }
    public float characterSpacing { get; set; }
    /// <summary>
    /// The RectTransform is created on first use and attached to no GameObject; on a Unity
    /// TextMeshPro object it is the object's own transform.
    /// </summary>
    public RectTransform rectTransform => rect ??= new RectTransform();
}
public sealed class TextMeshPro : TMP_Text { }
}
