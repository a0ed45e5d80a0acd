// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering): only the members that CameraMod and the game stand-in use,
// with plain bodies. No rendering, physics or input; the host (example/) plays the frames and sets Time.deltaTime.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero
        {
            get { return new Vector3(0f, 0f, 0f); }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static bool operator ==(Vector3 a, Vector3 b)
        {
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        public static bool operator !=(Vector3 a, Vector3 b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Vector3 v && this == v;
        }

        public override int GetHashCode()
        {
            return (x, y, z).GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.000}, {1:0.000}, {2:0.000})", x, y, z);
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        // Unity's order: z, then x, then y.
        public static Quaternion Euler(float x, float y, float z)
        {
            return Axis(0f, 1f, 0f, y) * Axis(1f, 0f, 0f, x) * Axis(0f, 0f, 1f, z);
        }

        private static Quaternion Axis(float ax, float ay, float az, float degrees)
        {
            double half = degrees * System.Math.PI / 360.0;
            float s = (float)System.Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)System.Math.Cos(half));
        }

        public Vector3 eulerAngles
        {
            get
            {
                float m02 = 2f * (x * z + w * y), m22 = 1f - 2f * (x * x + y * y), m12 = 2f * (y * z - w * x);
                float m10 = 2f * (x * y + w * z), m11 = 1f - 2f * (x * x + z * z);
                return new Vector3(Degrees(System.Math.Asin(System.Math.Clamp(-m12, -1f, 1f))), Degrees(System.Math.Atan2(m02, m22)), Degrees(System.Math.Atan2(m10, m11)));
            }
        }

        private static float Degrees(double radians)
        {
            float degrees = (float)(radians * 180.0 / System.Math.PI);
            return degrees < 0f ? degrees + 360f : degrees;
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float tx = 2f * (q.y * v.z - q.z * v.y), ty = 2f * (q.z * v.x - q.x * v.z), tz = 2f * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + q.y * tz - q.z * ty,
                v.y + q.w * ty + q.z * tx - q.x * tz,
                v.z + q.w * tz + q.x * ty - q.y * tx);
        }
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t)
        {
            t = System.Math.Clamp(t, 0f, 1f);
            return a + (b - a) * t;
        }

        public static float SmoothStep(float from, float to, float t)
        {
            t = System.Math.Clamp(t, 0f, 1f);
            return Lerp(from, to, t * t * (3f - 2f * t));
        }
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            System.Console.WriteLine(message);
        }
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public static float GetFloat(string key, float defaultValue)
        {
            return floats.TryGetValue(key, out float value) ? value : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            floats[key] = value;
        }
    }

    public class Object
    {
        internal static readonly List<Object> live = new List<Object>();

        public Object()
        {
            live.Add(this);
        }

        public virtual string name { get; set; }

        /// <summary>
        /// True for any non-null reference here; Unity's conversion also gives false for an object
        /// that has been destroyed.
        /// </summary>
        public static implicit operator bool(Object exists)
        {
            return !ReferenceEquals(exists, null);
        }

        /// <summary>
        /// Unlike Unity, the copies' Transforms start at the default position, rotation and scale.
        /// Each component is a shallow MemberwiseClone whose fields still point at the original's
        /// objects, where Unity remaps references inside the copied hierarchy.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            GameObject copy = Copy(original);
            copy.name += "(Clone)";
            return copy;
        }

        private static GameObject Copy(GameObject original)
        {
            GameObject copy = new GameObject(original.name);
            foreach (Component component in original.components.Where(c => !(c is Transform)))
            {
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                live.Add(clone);
            }
            for (int i = 0; i < original.transform.childCount; i++)
            {
                Copy(original.transform.GetChild(i).gameObject).transform.SetParent(copy.transform);
            }
            return copy;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Lists every Object constructed so far in creation order, since nothing ever leaves
        /// Object.live; Unity returns only objects that are currently loaded.
        /// </summary>
        public static Object[] FindObjectsOfTypeAll(System.Type type)
        {
            return Object.live.Where(type.IsInstanceOfType).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        // Unity runs Awake as the component is added.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = components.OfType<T>().ToList();
            for (int i = 0; i < transform.childCount; i++)
            {
                found.AddRange(transform.GetChild(i).gameObject.GetComponentsInChildren<T>());
            }
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();
        public Vector3 position;
        public Quaternion rotation = Quaternion.Euler(0f, 0f, 0f);
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// Only adds to the new parent's list: the child is not removed from an old parent. Unlike
        /// in Unity, moving the parent doesn't carry the child, because positions here are plain
        /// world values.
        /// </summary>
        public void SetParent(Transform parent)
        {
            parent.children.Add(this);
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Writes the Transform at once; Unity applies a set Rigidbody rotation through the physics
        /// step.
        /// </summary>
        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }
    }

    public class Camera : Component
    {
        /// <summary>
        /// A fixed 1920 by 1080 in this stub, where Unity reports the size of the actual render
        /// target.
        /// </summary>
        public int pixelWidth = 1920;
        public int pixelHeight = 1080;
        public float fieldOfView = 60f;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float tan = (float)System.Math.Tan(fieldOfView * System.Math.PI / 360.0);
            Vector3 local = new Vector3((2f * position.x / pixelWidth - 1f) * tan * pixelWidth / pixelHeight * position.z, (2f * position.y / pixelHeight - 1f) * tan * position.z, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return floats.TryGetValue(name, out float value) ? value : 0f;
        }
    }

    public class Renderer : Component
    {
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones;
    }

    public class LODGroup : Component
    {
        public Vector3 localReferencePoint;
    }

    public class CapsuleCollider : Component
    {
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        On,
        ShadowsOnly
    }
}
