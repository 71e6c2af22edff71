// Stand-in for UnityEngine and UnityEngine.Networking: a small one-process engine that runs behaviours frame by frame. Not Unity; it draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        public string name;
        bool destroyed;

        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        /// <summary>
        /// Destruction here is immediate, children and components included. Unity defers Destroy to
        /// the end of the current frame.
        /// </summary>
        public static void Destroy(Object o) {
            if (o is GameObject go) {
                go.transform.children.ToList().ForEach(c => Destroy(c.gameObject));
                go.components.ToList().ForEach(Destroy);
                Engine.objects.Remove(go);
            } else if (o is Component c) {
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object o) => (o as GameObject ?? ((Component)o).gameObject).keep = true;

        /// <summary>
        /// This makes a shallow copy that shares fields and components and is not registered with
        /// Engine. Unity's Instantiate copies the whole object with its components and children.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)((Object)original).MemberwiseClone();

        /// <summary>
        /// This includes components on inactive objects, which Unity's FindObjectsOfType skips by
        /// default.
        /// </summary>
        public static T[] FindObjectsOfType<T>() => Engine.objects.SelectMany(o => o.components).OfType<T>().ToArray();
    }

    public static class Engine {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        // кадр: Start один раз, FixedUpdate и Update живых поведений, затем сопрограммы, чьё ожидание прошло
        public static void Frame() {
            // deltaTime is a fixed 0.02, and FixedUpdate runs exactly once per Frame. In Unity,
            // deltaTime varies and FixedUpdate runs on its own fixed step, zero or more times per
            // frame. Behaviours added during this Frame wait until the next one to start.
            Time.time += Time.deltaTime;
            var live = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            foreach (var b in live.Where(b => !b.started)) {
                b.started = true;
                Call(b, "Start");
            }
            foreach (var name in new[] { "FixedUpdate", "Update" }) {
                live.Where(b => b).ToList().ForEach(b => Call(b, name));
            }
            coroutines.Where(c => c.at <= Time.time).ToList().ForEach(c => c.Resume());
            Input.down.Clear();
        }

        // следующая сцена: остаётся только отмеченное DontDestroyOnLoad
        public static void LoadScene() => objects.Where(o => !o.transform.root.gameObject.keep).ToList().ForEach(Object.Destroy);

        internal static void Call(object target, string method) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
    }

    public class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool keep;
        public readonly Transform transform;
        public int layer;
        public bool activeSelf = true;

        public GameObject(string name, params Type[] types) {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            Engine.objects.Add(this);
            types.Where(t => t != typeof(RectTransform)).ToList().ForEach(t => AddComponent(t));
        }

        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => activeSelf = value;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type) {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            Engine.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
    }

    public class Component : Object {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Transform : Component {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 position, localPosition, localEulerAngles;
        public Transform root => parent ? parent.root : this;

        public void SetParent(Transform newParent, bool worldPositionStays) {
            // worldPositionStays is ignored, and position and localPosition are independent
            // fields. Unity derives world position from the parent chain.
            parent?.children.Remove(this);
            parent = newParent;
            newParent.children.Add(this);
        }
    }

    public class RectTransform : Transform {
        public Vector2 anchorMin, anchorMax, offsetMin, offsetMax;
    }

    public class MonoBehaviour : Component {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) {
            var coroutine = new Coroutine { routine = routine, owner = this };
            Engine.coroutines.Add(coroutine);
            coroutine.Resume();
            return coroutine;
        }
    }

    public class Coroutine {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal float at;

        internal void Resume() {
            if (owner && routine.MoveNext()) {
                at = Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0f);
            } else {
                Engine.coroutines.Remove(this);
            }
        }
    }

    public class WaitForSeconds {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class ScriptableObject : Object {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Collider : Component {
        public bool enabled = true;
    }

    public class CanvasGroup : Component {
        public float alpha = 1f;
    }

    // надпись в мире
    public class TextMesh : Component {
        public string text = "";
        public Color color;
    }

    // ничего не рисуется: текстура и спрайт только принимают вызовы
    public class Texture2D : Object {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public enum TextureFormat { RGBA32 = 4 }

    public class Sprite : Object {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public struct Rect {
        public Rect(float x, float y, float width, float height) { }
    }

    public static class Time {
        public static float time { get; internal set; }
        public static float deltaTime => 0.02f;
    }

    public static class Input {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        // клавиша нажата на один кадр
        public static void Press(KeyCode key) => down.Add(key);
    }

    public enum KeyCode { Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9 }

    public static class Mathf {
        public const float Deg2Rad = (float)Math.PI / 180f;
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Clamp(int value, int min, int max) => Math.Min(Math.Max(value, min), max);
        public static float Clamp01(float value) => Math.Min(Math.Max(value, 0f), 1f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        // половина округляется к чётному
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
    }

    public struct Vector2 {
        public float x, y;
        public Vector2(float x, float y) => (this.x, this.y) = (x, y);
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public static float Distance(Vector2 a, Vector2 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }

    public struct Vector3 {
        public float x, y, z;
        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : new Vector3();
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
    }

    public struct Vector3Int {
        public int x, y, z;
        public Vector3Int(int x, int y, int z) => (this.x, this.y, this.z) = (x, y, z);
    }

    public struct Color {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
        public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);
    }

    public struct Color32 {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }
}

namespace UnityEngine.Networking {
    // хост — сервер и клиент в одном процессе
    public static class NetworkServer {
        public static bool active => true;
        public static GameObject FindLocalObject(NetworkInstanceId id) =>
            Object.FindObjectsOfType<NetworkBehaviour>().FirstOrDefault(b => b.netId.Value == id.Value)?.gameObject;
    }

    public struct NetworkInstanceId {
        public readonly uint Value;
        public NetworkInstanceId(uint value) => Value = value;
    }

    public class NetworkBehaviour : MonoBehaviour {
        static uint lastId;
        /// <summary>
        /// Ids come from a counter when the object is constructed. In Unity's networking, an object
        /// gets its netId only when it is spawned.
        /// </summary>
        public NetworkInstanceId netId { get; } = new NetworkInstanceId(++lastId);
    }

    public class NetworkWriter : BinaryWriter {
        public NetworkWriter() : base(new MemoryStream()) { }
        public void Write(NetworkInstanceId id) => Write(id.Value);
        public byte[] ToArray() => ((MemoryStream)BaseStream).ToArray();
    }

    public class NetworkReader : BinaryReader {
        public NetworkReader(byte[] data) : base(new MemoryStream(data)) { }
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadUInt32());
    }
}
