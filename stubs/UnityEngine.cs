// A plain stand-in for the Unity engine, not the engine: no physics, rendering or editor. It holds
// only the members that src/agent.cs and its host call. What physics would move (body transforms,
// HingeJoint.angle) is set by the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Puts a heading above fields in the inspector; there is no inspector here.
    /// </summary>
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    /// <summary>
    /// Puts space above a field in the inspector; there is no inspector here.
    /// </summary>
    public class SpaceAttribute : Attribute
    {
        public readonly float height;

        public SpaceAttribute(float height)
        {
            this.height = height;
        }
    }

    /// <summary>
    /// Marks a private field that the scene's loader fills.
    /// </summary>
    public class SerializeField : Attribute
    {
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

        public static Vector3 zero => new Vector3(0, 0, 0);

        public static Vector3 up => new Vector3(0, 1, 0);

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        /// <summary>
        /// A rotation of the given degrees about each axis, applied z first, then x, then y.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            return About(y, new Vector3(0, 1, 0)) * About(x, new Vector3(1, 0, 0)) * About(z, new Vector3(0, 0, 1));
        }

        /// <summary>
        /// The angles that Euler takes back to this rotation, each in 0..360, x within -90..90.
        /// </summary>
        public Vector3 eulerAngles
        {
            get
            {
                // Entries of the rotation matrix that the decomposition of the z, x, y order reads.
                float m02 = 2f * (x * z + w * y);
                float m10 = 2f * (x * y + w * z);
                float m11 = 1f - 2f * (x * x + z * z);
                float m12 = 2f * (y * z - w * x);
                float m22 = 1f - 2f * (x * x + y * y);
                return new Vector3(Degrees(Math.Asin(Math.Clamp(-m12, -1f, 1f))), Degrees(Math.Atan2(m02, m22)), Degrees(Math.Atan2(m10, m11)));
            }
            set
            {
                this = Euler(value.x, value.y, value.z);
            }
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
            float x = q.x, y = q.y, z = q.z, w = q.w;
            return new Vector3(
                (1f - 2f * (y * y + z * z)) * v.x + 2f * (x * y - w * z) * v.y + 2f * (x * z + w * y) * v.z,
                2f * (x * y + w * z) * v.x + (1f - 2f * (x * x + z * z)) * v.y + 2f * (y * z - w * x) * v.z,
                2f * (x * z - w * y) * v.x + 2f * (y * z + w * x) * v.y + (1f - 2f * (x * x + y * y)) * v.z);
        }

        private static Quaternion About(float degrees, Vector3 axis)
        {
            double half = degrees * Math.PI / 360.0;
            float sin = (float)Math.Sin(half);
            return new Quaternion(axis.x * sin, axis.y * sin, axis.z * sin, (float)Math.Cos(half));
        }

        private static float Degrees(double radians)
        {
            float degrees = (float)(radians * 180.0 / Math.PI);
            return degrees < 0f ? degrees + 360f : degrees;
        }
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        /// <summary>
        /// Rounds to the nearest whole number, a half to the even one.
        /// </summary>
        public static float Round(float f)
        {
            return (float)Math.Round(f, MidpointRounding.ToEven);
        }
    }

    public static class Random
    {
        private static readonly System.Random Source = new System.Random();

        /// <summary>
        /// A whole number from min up to but not including max.
        /// </summary>
        public static int Range(int min, int max)
        {
            return Source.Next(min, max);
        }
    }

    /// <summary>
    /// Reads the axes of ProjectSettings/InputManager.asset beside the program.
    /// </summary>
    public static class Input
    {
        /// <summary>
        /// The keys the host holds down, named as the Input Manager's buttons name them.
        /// </summary>
        public static readonly HashSet<string> HeldKeys = new HashSet<string>();

        private static Dictionary<string, string[]> axes;

        /// <summary>
        /// +1 while the axis's positive button is held, -1 while its negative button is, else 0.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            axes ??= ReadAxes(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "InputManager.asset"));
            if (!axes.TryGetValue(axisName, out string[] buttons))
            {
                throw new ArgumentException("Input Axis " + axisName + " is not set up in the Input Manager.", nameof(axisName));
            }
            return (HeldKeys.Contains(buttons[0]) ? 1f : 0f) - (HeldKeys.Contains(buttons[1]) ? 1f : 0f);
        }

        /// <summary>
        /// Each axis by its m_Name, with its positive and negative buttons.
        /// </summary>
        private static Dictionary<string, string[]> ReadAxes(string path)
        {
            var read = new Dictionary<string, string[]>();
            string[] buttons = null;
            foreach (string line in File.ReadLines(path))
            {
                // An entry of the m_Axes list starts with "- ", its other keys stand below it.
                string entry = line.Trim().TrimStart('-').Trim();
                int colon = entry.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }
                string key = entry.Substring(0, colon);
                string value = entry.Substring(colon + 1).Trim();
                if (key == "m_Name")
                {
                    buttons = new string[2];
                    read[value] = buttons;
                }
                else if (key == "positiveButton" && buttons != null)
                {
                    buttons[0] = value;
                }
                else if (key == "negativeButton" && buttons != null)
                {
                    buttons[1] = value;
                }
            }
            return read;
        }
    }

    public class Object
    {
        /// <summary>
        /// Takes a component off its GameObject. Unity waits for the end of the frame; this takes
        /// it off at once.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is Component component)
            {
                component.gameObject.Components.Remove(component);
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public readonly string name;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return Components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// This object's components first, then its children's depth-first in child order, each
        /// object's in the order they were added.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : Component
        {
            var found = new List<T>();
            Collect(transform, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform node, List<T> found) where T : Component
        {
            found.AddRange(node.gameObject.Components.OfType<T>());
            for (int i = 0; i < node.Children.Count; ++i)
            {
                Collect(node.Children[i], found);
            }
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();

        private Transform parent;

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.Euler(0, 0, 0);

        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        /// <summary>
        /// Moves this transform under another, keeping its local position, rotation and scale.
        /// </summary>
        public void SetParent(Transform parent)
        {
            this.parent?.Children.Remove(this);
            this.parent = parent;
            parent?.Children.Add(this);
        }

        public Transform GetChild(int index)
        {
            return Children[index];
        }

        /// <summary>
        /// The parent's position plus the parent's rotation applied to localPosition; scale is not
        /// applied.
        /// </summary>
        public Vector3 position => parent == null ? localPosition : parent.position + parent.rotation * localPosition;

        public Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 up => rotation * Vector3.up;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }

        public Vector3 angularVelocity { get; set; }

        /// <summary>
        /// The body's world position, since no mass is laid out here.
        /// </summary>
        public Vector3 worldCenterOfMass => transform.position;
    }

    public struct JointMotor
    {
        public float force;
        public float targetVelocity;
        public bool freeSpin;
    }

    public struct JointSpring
    {
        public float spring;
        public float damper;
        public float targetPosition;
    }

    public class HingeJoint : Component
    {
        public Rigidbody connectedBody { get; set; }

        public bool autoConfigureConnectedAnchor { get; set; }

        public Vector3 connectedAnchor { get; set; }

        public Vector3 anchor { get; set; }

        public Vector3 axis { get; set; }

        public float breakForce { get; set; }

        public float breakTorque { get; set; }

        public JointMotor motor { get; set; }

        public bool useMotor { get; set; }

        public JointSpring spring { get; set; }

        public bool useSpring { get; set; }

        /// <summary>
        /// The joint's angle in degrees, set by the host in place of physics.
        /// </summary>
        public float angle { get; set; }
    }
}
