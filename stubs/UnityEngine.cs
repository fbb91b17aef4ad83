// Stand-in for the Unity engine that loads this project's scripts: only the members that the scripts
// and the example call, with plain bodies. Engine.Frame() is the frame that the host runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.AI;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public static implicit operator bool(Object o)
        {
            return !(o is null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            return a ? ReferenceEquals(a, b) : !b;
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object o)
        {
            return base.Equals(o);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Active<T>().FirstOrDefault();
        }

        public static void Destroy(Object o)
        {
            if (!o)
            {
                return;
            }
            // Destruction happens at once here, OnDestroy included, while Unity waits until the
            // end of the frame; child objects also stay alive, where Unity destroys them with
            // their parent.
            o.destroyed = true;
            if (o is GameObject g)
            {
                GameObject.all.Remove(g);
                foreach (var c in g.components.ToArray())
                {
                    Destroy(c);
                }
            }
            else if (o is Component c)
            {
                c.gameObject.components.Remove(c);
                Engine.Call(c, "OnDestroy", null);
            }
        }

        internal static T[] Active<T>()
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public string name;
        public string tag = "Untagged";
        public int layer;
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        private bool active = true;

        internal bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            active = value;
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public static GameObject Find(string name)
        {
            Transform parent = null;
            GameObject found = null;
            foreach (var part in name.Split('/'))
            {
                found = all.FirstOrDefault(g => g.name == part && g.activeInHierarchy && (parent == null || g.transform.parent == parent));
                if (found == null)
                {
                    return null;
                }
                parent = found.transform;
            }
            return found;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // Awake waits here for the next Engine.Frame, while Unity calls it during AddComponent
            // on an active object.
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return all.Where(g => g.activeInHierarchy && g.transform.IsChildOf(transform)).SelectMany(g => g.GetComponents<T>()).ToArray();
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (var component in components.ToArray())
            {
                received |= Engine.Call(component, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.Log("SendMessage " + methodName + " has no receiver!");
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                Engine.routines.Add((this, routine));
            }
        }
    }

    public class Transform : Component
    {
        private Vector3 localPosition;
        private Transform parentTransform;

        public Vector3 position
        {
            // Only the parent's position is added here; Unity also applies the parent's rotation
            // and scale.
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                var p = position;
                parentTransform = value;
                position = p;
            }
        }

        internal bool IsChildOf(Transform root)
        {
            for (var t = this; t != null; t = t.parent)
            {
                if (t == root)
                {
                    return true;
                }
            }
            return false;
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

        public static Vector3 zero
        {
            get { return new Vector3(0, 0, 0); }
        }

        public static Vector3 one
        {
            get { return new Vector3(1, 1, 1); }
        }

        internal float this[int i]
        {
            get { return i == 0 ? x : i == 1 ? y : z; }
        }

        public float magnitude
        {
            get { return (float)Math.Sqrt(x * x + y * y + z * z); }
        }

        public Vector3 normalized
        {
            get { return magnitude > 0 ? this * (1 / magnitude) : zero; }
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).magnitude;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
        }
    }

    // The one collider shape: a box of this size, centred on its object.
    public class Collider : Component
    {
        public Vector3 size = Vector3.one;

        internal float Distance(Ray ray)
        {
            float near = 0, far = Mathf.Infinity;
            for (int i = 0; i < 3; i++)
            {
                float low = transform.position[i] - size[i] / 2, high = low + size[i];
                float o = ray.origin[i], d = ray.direction[i];
                if (d == 0)
                {
                    if (o < low || o > high)
                    {
                        return Mathf.Infinity;
                    }
                    continue;
                }
                float t1 = (low - o) / d, t2 = (high - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            // A ray that starts inside the box hits it at distance 0, while Unity's raycasts miss
            // colliders they start inside.
            return near <= far ? near : Mathf.Infinity;
        }

        internal bool Touches(Vector3 center, float radius)
        {
            float squared = 0;
            for (int i = 0; i < 3; i++)
            {
                float d = Math.Max(Math.Abs(center[i] - transform.position[i]) - size[i] / 2, 0);
                squared += d * d;
            }
            return squared <= radius * radius;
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
        public Transform transform;
        public Vector3 point;
    }

    public static class Physics
    {
        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return Object.Active<Collider>().Where(c => c.Touches(position, radius)).ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            foreach (var collider in Object.Active<Collider>())
            {
                float distance = collider.Distance(ray);
                // Distance is counted in lengths of ray.direction, not in world units as in Unity,
                // which normalises the direction first.
                if ((layerMask & 1 << collider.gameObject.layer) != 0 && distance < maxDistance)
                {
                    maxDistance = distance;
                    hitInfo.transform = collider.transform;
                    hitInfo.point = ray.origin + ray.direction * distance;
                }
            }
            return hitInfo.transform != null;
        }
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int value)
        {
            return new LayerMask { value = value };
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 velocity;

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            var away = transform.position - explosionPosition;
            float force = explosionForce * (1 - away.magnitude / explosionRadius);
            // Velocity changes at once by the force, with no mass and no check of isKinematic,
            // unlike Unity; nothing here moves the body by its velocity either.
            if (force > 0)
            {
                velocity = velocity + away.normalized * force;
            }
        }
    }

    // A top-down view: the screen's centre lies under the camera, its x along the world's x, its y along z.
    public class Camera : Behaviour
    {
        private const float orthographicSize = 10;
        private const int pixelWidth = 1000, pixelHeight = 1000;

        public static Camera main
        {
            // Returns the first active camera whatever its tag, where Unity takes the one tagged
            // MainCamera.
            get { return FindObjectOfType<Camera>(); }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            // Size and screen are fixed here, unlike Unity: each pixel is 2 × 10 / 1000 = 0.02
            // units, so screen x 700 lies 4 units along world x from the camera.
            float unit = 2 * orthographicSize / pixelHeight;
            var offset = new Vector3((position.x - pixelWidth / 2f) * unit, 0, (position.y - pixelHeight / 2f) * unit);
            return new Ray(transform.position + offset, new Vector3(0, -1, 0));
        }
    }

    public class LineRenderer : Behaviour
    {
        private Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, value); }
        }

        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, this.positions, this.positions.Length);
        }

        public Vector3 GetPosition(int index)
        {
            return positions[index];
        }
    }

    /// <summary>
    /// Yielding this, or any value but WaitForSeconds, resumes the routine in Engine.Frame's
    /// routine pass, after Update and before LateUpdate, not at the frame's end as in Unity.
    /// </summary>
    public class WaitForEndOfFrame
    {
    }

    public class WaitForFixedUpdate
    {
    }

    public class WaitForSeconds
    {
        internal readonly float until;

        public WaitForSeconds(float seconds)
        {
            until = Time.time + seconds;
        }
    }

    public static class Time
    {
        public static float timeScale = 1, time, timeSinceLevelLoad, deltaTime;
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public class HideInInspector : Attribute
    {
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values are kept only in memory for the life of the process, unlike Unity, which saves
        /// them to disk.
        /// </summary>
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public static int GetInt(string key, int defaultValue)
        {
            return values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
        }
    }

    public static class Application
    {
        public static string loadedLevelName = "";
        public static int loadedLevel;

        public static void LoadLevel(string name)
        {
            // Everything is destroyed at once and no scene is loaded, and loadedLevel is left
            // unchanged; Unity loads the named scene.
            foreach (var go in GameObject.all.ToArray())
            {
                Object.Destroy(go);
            }
            loadedLevelName = name;
            Time.timeSinceLevelLoad = 0;
        }
    }

    public struct Touch
    {
        public int fingerId;
    }

    // The host sets the frame's mouse input; the frame clears the button downs and ups at its end.
    public static class Input
    {
        public static Vector3 mousePosition;
        public static Touch[] touches = new Touch[0];
        public static readonly bool[] buttonDown = new bool[3], buttonUp = new bool[3];

        public static bool GetMouseButtonDown(int button)
        {
            return buttonDown[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return buttonUp[button];
        }
    }

    // The host's side of the engine: one frame of its loop, a fixed step of time scaled by Time.timeScale.
    public static class Engine
    {
        public static float step = 0.02f;
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> routines = new List<(MonoBehaviour, IEnumerator)>();

        public static void Frame()
        {
            Time.deltaTime = step * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;
            // Only Awake, Start, Update and LateUpdate are sent; unlike Unity there is no OnEnable
            // or FixedUpdate, and Awake comes at the first frame, not at creation.
            var behaviours = Object.Active<MonoBehaviour>().Where(b => b.enabled).ToArray();
            foreach (var b in behaviours.Where(b => !b.awoken))
            {
                b.awoken = true;
                Call(b, "Awake", null);
            }
            foreach (var b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start", null);
            }
            Send(behaviours, "Update");
            foreach (var r in routines.ToArray())
            {
                var wait = r.routine.Current as WaitForSeconds;
                if (!r.owner || (wait == null || Time.time >= wait.until) && !r.routine.MoveNext())
                {
                    routines.Remove(r);
                }
            }
            foreach (var agent in Object.Active<NavMeshAgent>().Where(a => a.enabled))
            {
                agent.Walk();
            }
            Send(behaviours, "LateUpdate");
            Array.Clear(Input.buttonDown);
            Array.Clear(Input.buttonUp);
        }

        private static void Send(MonoBehaviour[] behaviours, string methodName)
        {
            foreach (var b in behaviours.Where(b => b && b.enabled))
            {
                Call(b, methodName, null);
            }
        }

        // Calls the named method, private or not, with the value as its one argument, or with none when it is null.
        internal static bool Call(object target, string methodName, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == (value == null ? 0 : 1));
                if (method != null)
                {
                    method.Invoke(target, value == null ? null : new[] { value });
                    return true;
                }
            }
            return false;
        }
    }
}

namespace UnityEngine.AI
{
    public class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
    }

    // Walks a straight line to its destination at its speed, one frame at a time.
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        private Vector3 destination;

        public bool hasPath { get; private set; }

        // A new destination's path is ready on the following frame.
        public bool pathPending { get; private set; }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            path.corners = new[] { transform.position, targetPosition };
            return true;
        }

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            pathPending = true;
            return true;
        }

        public void ResetPath()
        {
            pathPending = false;
            hasPath = false;
        }

        internal void Walk()
        {
            if (pathPending)
            {
                pathPending = false;
                hasPath = true;
                return;
            }
            if (!hasPath)
            {
                return;
            }
            var way = destination - transform.position;
            // The agent moves at full speed from the first frame, while Unity's agent speeds up by
            // its acceleration.
            float stride = speed * Time.deltaTime;
            if (way.magnitude <= stride)
            {
                transform.position = destination;
                hasPath = false;
            }
            else
            {
                transform.position = transform.position + way.normalized * stride;
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        // Set by the host while its pointer is over a UI object.
        public bool pointerOverUI;

        public static EventSystem current
        {
            get { return FindObjectOfType<EventSystem>(); }
        }

        public bool IsPointerOverGameObject()
        {
            return pointerOverUI;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return pointerOverUI;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction calls;

        public void AddListener(UnityAction call)
        {
            calls += call;
        }

        public void Invoke()
        {
            calls?.Invoke();
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}
