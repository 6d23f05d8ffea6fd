// Stand-in for the Unity engine: objects, components, instantiation, bundles, shaders, physics overlap, the clock with its repeating invokes, scenes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;
        public string name { get; set; }
        public static implicit operator bool(Object obj) => obj != null && !obj.m_destroyed;

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            GameObject clone = source.Clone(map, null);
            clone.name = source.name + "(Clone)";
            clone.transform.position = position;
            foreach (Component component in map.Values.OfType<Component>())
                foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                    if (field.GetValue(component) is Object value && map.TryGetValue(value, out Object inClone)) field.SetValue(component, inClone);
            foreach (MonoBehaviour behaviour in map.Values.OfType<MonoBehaviour>()) behaviour.Wake();
            return (T)map[original];
        }

        /// <summary>
        /// Destroys at once, calling OnDestroy right away, and casts to GameObject, so a component
        /// cannot be passed. Unity destroys at the end of the frame and removes just the component
        /// when given one.
        /// </summary>
        public static void Destroy(Object obj)
        {
            foreach (Component component in ((GameObject)obj).GetComponentsInChildren<Component>(true))
            {
                (component as MonoBehaviour)?.Call("OnDestroy");
                component.m_destroyed = component.gameObject.m_destroyed = true;
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal bool m_asset;
        internal readonly List<Component> m_components = new List<Component>();
        public GameObject(string name) { this.name = name; this.AddComponent<Transform>(); s_all.Add(this); }
        public Transform transform => (Transform)this.m_components[0];
        public bool activeSelf { get; private set; } = true;
        public T GetComponent<T>() => this.m_components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => this.GetComponentsInChildren<T>(false).FirstOrDefault();
        /// <summary>
        /// An inactive object skips only its own components and still searches its children. Unity
        /// leaves out the whole inactive branch unless includeInactive is set.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) => (includeInactive || this.activeSelf ? this.m_components.OfType<T>() : new T[0]).Concat(this.transform.m_children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        public T AddComponent<T>() where T : Component => (T)this.AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            this.m_components.Add(component);
            (component as MonoBehaviour)?.Wake();
            return component;
        }

        public void SetActive(bool value)
        {
            this.activeSelf = value;
            foreach (MonoBehaviour behaviour in this.m_components.OfType<MonoBehaviour>()) behaviour.Wake();
        }

        internal GameObject Clone(Dictionary<Object, Object> map, Transform parent)
        {
            var clone = new GameObject(this.name) { activeSelf = this.activeSelf };
            map[this] = clone;
            map[this.transform] = clone.transform;
            clone.transform.SetParent(parent);
            clone.transform.m_localPosition = this.transform.m_localPosition;
            foreach (Component component in this.m_components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(component.GetType());
                // Copies every public instance field as is, so arrays and other reference values
                // are shared with the original. Unity copies serialized fields, including private
                // ones marked SerializeField, and duplicates serialized arrays and classes.
                foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) field.SetValue(copy, field.GetValue(component));
                copy.gameObject = clone;
                clone.m_components.Add(copy);
                map[component] = copy;
            }
            foreach (Transform child in this.transform.m_children) child.gameObject.Clone(map, clone.transform);
            return clone;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => this.gameObject.transform;
        public T GetComponent<T>() => this.gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => this.gameObject.GetComponentInChildren<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform transform = this.transform; transform != null; transform = transform.m_parent)
                if (transform.GetComponent<T>() is T found) return found;
            return default;
        }
    }

    public class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition;
        /// <summary>
        /// Only adds positions and ignores rotation and scale, which Unity applies through the
        /// parent.
        /// </summary>
        public Vector3 position { get => this.m_parent == null ? this.m_localPosition : this.m_parent.position + this.m_localPosition; set => this.m_localPosition = this.m_parent == null ? value : value - this.m_parent.position; }
        internal void SetParent(Transform parent) { this.m_parent = parent; parent?.m_children.Add(this); }
    }

    public class MonoBehaviour : Component
    {
        private bool m_awake;
        internal void Call(string method) => this.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Time.s_repeating.Add(new Time.Repeating { m_behaviour = this, m_method = methodName, m_next = Time.time + time, m_rate = repeatRate });

        internal void Wake()
        {
            // Checks only the object's own active flag, where Unity needs the object active in the
            // hierarchy.
            if (this.m_awake || !this.gameObject.activeSelf || this.gameObject.m_asset) return;
            this.m_awake = true;
            this.Call("Awake");
        }
    }

    public static class Time
    {
        internal sealed class Repeating { internal MonoBehaviour m_behaviour; internal string m_method; internal float m_next, m_rate; }
        internal static readonly List<Repeating> s_repeating = new List<Repeating>();
        public static float time { get; private set; }

        public static void Advance(float seconds)
        {
            float end = time + seconds;
            // Time stands still except here. Every repeating call that falls due runs in order of
            // due time, with time set to that call's moment.
            for (Repeating next; (next = s_repeating.Where(r => r.m_behaviour).OrderBy(r => r.m_next).FirstOrDefault()) != null && next.m_next <= end; next.m_next += next.m_rate)
            {
                time = next.m_next;
                next.m_behaviour.Call(next.m_method);
            }
            time = end;
        }
    }

    public class Collider : Component { }
    public class Renderer : Component { public Material[] sharedMaterials = new Material[0]; }
    public class Material : Object { public Shader shader; }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_engineShaders = new Dictionary<string, Shader>();
        /// <summary>
        /// An unknown name gives a new shader here, where Unity's Shader.Find returns null.
        /// </summary>
        public static Shader Find(string name) => s_engineShaders.TryGetValue(name, out Shader shader) ? shader : s_engineShaders[name] = new Shader { name = name };
    }

    public class AssetBundle : Object
    {
        private readonly Dictionary<string, GameObject> m_assets = new Dictionary<string, GameObject>();
        public T LoadAsset<T>(string name) where T : Object => this.m_assets.GetValueOrDefault(name) as T;

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            var objects = new Dictionary<string, GameObject>();
            using var reader = new StreamReader(stream);
            for (string line; (line = reader.ReadLine()) != null;)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#")) continue;
                int slash = words[0].LastIndexOf('/');
                var asset = objects[words[0]] = new GameObject(words[0].Substring(slash + 1)) { m_asset = true };
                if (slash < 0) bundle.m_assets[asset.name] = asset; else asset.transform.SetParent(objects[words[0].Substring(0, slash)].transform);
                foreach (string[] component in words.Skip(1).Select(word => word.Split('=')))
                    if (asset.AddComponent(typeof(AssetBundle).Assembly.GetTypes().Single(type => type.Name == component[0])) is Renderer renderer)
                        renderer.sharedMaterials = new[] { new Material { shader = new Shader { name = component[1] } } };
            }
            return bundle;
        }
    }

    public struct Vector2
    {
        public float x, y;
        public static Vector2 operator *(Vector2 v, float d) => new Vector2 { x = v.x * d, y = v.y * d };
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float magnitude => MathF.Sqrt(this.x * this.x + this.y * this.y + this.z * this.z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Quaternion { public static Quaternion identity => default; }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
    }

    public static class Random
    {
        private static readonly System.Random s_random = new System.Random();
        public static float Range(float min, float max) => min + (float)s_random.NextDouble() * (max - min);
        public static Vector2 insideUnitCircle { get { float angle = Range(0f, 2f * MathF.PI), radius = MathF.Sqrt(Range(0f, 1f)); return new Vector2 { x = radius * MathF.Cos(angle), y = radius * MathF.Sin(angle) }; } }
    }

    public static class Physics
    {
        /// <summary>
        /// Measures to the collider's transform position, not to its shape as Unity's physics does.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius) => GameObject.s_all.Where(go => go && go.activeSelf && !go.m_asset).SelectMany(go => go.m_components.OfType<Collider>()).Where(collider => (collider.transform.position - position).magnitude <= radius).ToArray();
    }

    public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) => this.header = header; }
    public static class Debug { }
}

namespace UnityEngine.SceneManagement
{
    public readonly record struct Scene(string name);

    public static class SceneManager
    {
        private static Scene s_active = new Scene("start");
        public static Scene GetActiveScene() => s_active;
        public static void LoadScene(string sceneName) => s_active = new Scene(sceneName);
    }
}
