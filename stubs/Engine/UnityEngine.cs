// Stands in for Unity's UnityEngine module: objects, components, transforms, behaviours and their
// coroutines, vectors, input, the camera's ray, the table's collider, JSON, sound and logging.
// Nothing is drawn; Engine (Engine.cs) keeps the scene and runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static GameObject Instantiate(GameObject original)
        {
            var copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(original, null, copies);
            copy.name += "(Clone)";
            foreach (KeyValuePair<object, object> pair in copies)
            {
                if (pair.Key is Component)
                {
                    // Only public fields are copied, so private fields marked SerializeField keep
                    // the new component's defaults. Unity's Instantiate copies those serialized
                    // private fields too.
                    foreach (FieldInfo field in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                    {
                        field.SetValue(pair.Value, CopyValue(field.GetValue(pair.Key), copies));
                    }
                }
            }
            return copy;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = Instantiate(original);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        /// <summary>
        /// Detaches the object at once and leaves it whole, so it just drops out of the scene.
        /// Unity destroys the object at the end of the frame.
        /// </summary>
        public static void Destroy(GameObject obj) => obj.transform.Detach();

        static GameObject CopyTree(GameObject original, Transform parent, Dictionary<object, object> copies)
        {
            var copy = new GameObject(original.name);
            copy.SetActive(original.activeSelf);
            copy.transform.SetParent(parent);
            copies[original] = copy;
            foreach (Component component in original.components)
            {
                copies[component] = component is Transform ? copy.transform : copy.AddComponent(component.GetType());
            }
            foreach (Transform child in original.transform.children)
            {
                CopyTree(child.gameObject, copy.transform, copies);
            }
            return copy;
        }

        // References into the copied tree point at their copies, inside lists and arrays too.
        static object CopyValue(object value, Dictionary<object, object> copies)
        {
            if (value != null && copies.TryGetValue(value, out object copy))
            {
                return copy;
            }
            if (value is Array array)
            {
                var items = (Array)array.Clone();
                for (int i = 0; i < items.Length; i++)
                {
                    items.SetValue(CopyValue(items.GetValue(i), copies), i);
                }
                return items;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var items = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    items.Add(CopyValue(item, copies));
                }
                return items;
            }
            return value;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.roots.Add(transform);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy =>
            activeSelf && (transform.parent != null ? transform.parent.gameObject.activeInHierarchy : Engine.roots.Contains(transform));

        /// <summary>
        /// Only sets the flag, and no OnEnable or OnDisable is called, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>()
        {
            if (GetComponent<T>() is T own)
            {
                return own;
            }
            foreach (Transform child in transform.children.Where(c => c.gameObject.activeSelf))
            {
                if (child.gameObject.GetComponentInChildren<T>() is T found)
                {
                    return found;
                }
            }
            return default;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public static GameObject Find(string name) => Engine.ActiveObjects().FirstOrDefault(o => o.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    /// <summary>
    /// Positions are world positions; moving a parent leaves its children where they are.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Quaternion rotation;

        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        List<Transform> siblings => parent != null ? parent.children : Engine.roots;

        public void SetParent(Transform parent)
        {
            Detach();
            this.parent = parent;
            siblings.Add(this);
        }

        public void SetAsFirstSibling()
        {
            siblings.Remove(this);
            siblings.Insert(0, this);
        }

        /// <summary>
        /// Matches only a direct child's name, so a path such as "a/b" finds nothing. Unity's
        /// Transform.Find follows such a path.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);

        // A copy, so children can be destroyed while they are enumerated.
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal void Detach()
        {
            siblings.Remove(this);
            parent = null;
        }
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            coroutine.Step();
            if (!coroutine.done)
            {
                Engine.coroutines.Add(coroutine);
            }
            return coroutine;
        }

        public static void print(object message) => Debug.Log(message);
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        object wait;
        float until;
        int frame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool ready => wait is WaitForSeconds ? Time.time >= until : wait is Coroutine nested ? nested.done : Engine.frameCount > frame;

        internal void Step()
        {
            done = !routine.MoveNext();
            wait = routine.Current;
            frame = Engine.frameCount;
            until = Time.time + (wait as WaitForSeconds)?.seconds ?? 0;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
    }

    /// <summary>
    /// Keeps the Euler angles in degrees, applied z, then x, then y.
    /// </summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    /// <summary>
    /// A blank placeholder that only has the name of the art it stands for.
    /// </summary>
    public class Sprite : Object
    {
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    public enum KeyCode { Return = 13 }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);

        /// <summary>
        /// Not Unity's: the key is down for the next frame.
        /// </summary>
        public static void Press(KeyCode key) => pressed.Add(key);

        internal static void EndFrame() => pressed.Clear();
    }

    /// <summary>
    /// A perspective camera on a fixed screen of 1920 by 1080 pixels with a vertical field of view of
    /// 60 degrees.
    /// </summary>
    public class Camera : MonoBehaviour
    {
        /// <summary>
        /// Takes the first active Camera in scene order, whatever its tag. Unity's Camera.main
        /// takes only a camera tagged MainCamera.
        /// </summary>
        public static Camera main => Engine.ActiveObjects().Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        public Ray ScreenPointToRay(Vector3 point)
        {
            float perPixel = MathF.Tan(MathF.PI / 6) / 540;
            float x = (point.x - 960) * perPixel, y = (point.y - 540) * perPixel, z = 1;
            Vector3 angles = transform.rotation.eulerAngles;
            (x, y) = Turn(x, y, angles.z);
            (y, z) = Turn(y, z, angles.x);
            (z, x) = Turn(z, x, angles.y);
            float length = MathF.Sqrt(x * x + y * y + z * z);
            return new Ray(transform.position, new Vector3(x / length, y / length, z / length));
        }

        static (float, float) Turn(float a, float b, float degrees)
        {
            float cos = MathF.Cos(degrees * MathF.PI / 180), sin = MathF.Sin(degrees * MathF.PI / 180);
            return (a * cos - b * sin, a * sin + b * cos);
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class Physics
    {
        /// <summary>
        /// The table's collider is the plane y = 0.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            float distance = -ray.origin.y / ray.direction.y;
            Vector3 o = ray.origin, d = ray.direction;
            hit = new RaycastHit { point = new Vector3(o.x + d.x * distance, 0, o.z + d.z * distance) };
            return distance >= 0 && distance <= maxDistance;
        }
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;

        public static int Abs(int value) => Math.Abs(value);
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed) => random = new System.Random(seed);

        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>
    /// Public fields by name, on Newtonsoft.Json; keys that are missing leave defaults, and no
    /// constructor is run.
    /// </summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new Resolver() };

        public static string ToJson(object obj) => ToJson(obj, false);

        /// <summary>
        /// Newtonsoft's resolver also writes and reads public properties, which Unity's JsonUtility
        /// skips.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);

        class Resolver : DefaultContractResolver
        {
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                contract.DefaultCreatorNonPublic = false;
                return contract;
            }
        }
    }

    public class AudioSource : MonoBehaviour
    {
        /// <summary>
        /// The clip's length in seconds: isPlaying holds for that long after Play.
        /// </summary>
        public float length;
        float playedAt = float.NegativeInfinity;

        public bool isPlaying => Time.time < playedAt + length;

        /// <summary>
        /// Plays nothing. With the default length of 0, isPlaying never becomes true, while Unity's
        /// isPlaying depends on the clip it plays.
        /// </summary>
        public void Play() => playedAt = Time.time;
    }
}
