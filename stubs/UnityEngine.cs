// Stand-in for the Unity engine (UnityEngine, its SceneManagement, UI and Events namespaces) and TextMeshPro,
// so the scripts run outside Unity. The host builds the scenes, sets Input and calls PlayerLoop.Tick once a
// frame. Left out: rendering, audio, assets, the editor and real physics: colliders are upright boxes
// and the ground is the plane y = 0.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using N = System.Numerics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1;
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        internal float magnitude => Mathf.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : default;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0, 1);
        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        N.Quaternion q;
        Quaternion(N.Quaternion q) { this.q = q; }
        public static Quaternion identity => new Quaternion(N.Quaternion.Identity);
        // Unity's order: z, then x, then y, in degrees.
        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion(N.Quaternion.CreateFromYawPitchRoll(y * Rad, x * Rad, z * Rad));
        const float Rad = MathF.PI / 180;
        internal Quaternion inverse => new Quaternion(N.Quaternion.Inverse(q));
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.q * b.q);
        public static Vector3 operator *(Quaternion a, Vector3 v)
        {
            var r = N.Vector3.Transform(new N.Vector3(v.x, v.y, v.z), a.q);
            return new Vector3(r.X, r.Y, r.Z);
        }
    }

    public static class Mathf
    {
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    public static class Time
    {
        public static float time, deltaTime;
    }

    public enum KeyCode { T = 116, F2 = 283 }

    public static class Input
    {
        public static Dictionary<string, float> axes = new();
        public static HashSet<string> buttons = new(), buttonsDown = new();
        public static HashSet<KeyCode> keysDown = new();
        /// <summary>
        /// An axis or button name missing from these sets reads as 0 or false here, where Unity
        /// throws for a name not set up in its Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetButton(string buttonName) => buttons.Contains(buttonName);
        public static bool GetButtonDown(string buttonName) => buttonsDown.Contains(buttonName);
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    /// <summary>
    /// Object has no == overload here, so a destroyed object still compares unequal to null, unlike
    /// Unity, where it equals null.
    /// </summary>
    public class Object
    {
        public static T Instantiate<T>(T original) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            Copy(GameObjectOf(original), null, map);
            // Fields of the copied components that point into the copied tree point at the copies.
            foreach (var c in map.Values.OfType<MonoBehaviour>())
                foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (f.GetValue(c) is Object o && map.TryGetValue(o, out var copy))
                        f.SetValue(c, copy);
            PlayerLoop.Awaken();
            return (T)map[original];
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = Instantiate<GameObject>(original);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        static void Copy(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            // The copy keeps the original's name; Unity adds "(Clone)" to the name of an
            // instantiated root.
            var copy = new GameObject(original.name) { tag = original.tag };
            copy.SetActive(original.activeSelf);
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var c in original.components)
            {
                var k = c.Clone(copy);
                copy.components.Add(k);
                map[c] = k;
            }
            foreach (var child in original.transform.children)
                Copy(child.gameObject, copy.transform, map);
        }

        /// <summary>
        /// When the delay passes, the whole GameObject is removed even if obj is a component;
        /// Unity's Destroy on a component removes only that component.
        /// </summary>
        public static void Destroy(Object obj, float t = 0) => PlayerLoop.destroys.Add((obj, Time.time + t));
        public static void DontDestroyOnLoad(Object target) => GameObjectOf(target).kept = true;
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
        internal static GameObject GameObjectOf(Object o) => o as GameObject ?? ((Component)o).gameObject;
    }

    public class GameObject : Object
    {
        internal static List<GameObject> all = new();
        internal List<Component> components = new();
        internal bool kept, destroyed;
        public string name, tag = "Untagged";
        public readonly Transform transform;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            all.Add(this);
        }

        internal bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// No OnEnable or OnDisable is sent here, where Unity sends them when activation changes.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component
        {
            var c = Activator.CreateInstance<T>();
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        internal void Remove()
        {
            destroyed = true;
            all.Remove(this);
            foreach (var child in transform.children.ToArray()) child.gameObject.Remove();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal bool awoken, started;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        /// <summary>
        /// This search also enters inactive children, which Unity's GetComponentInChildren without
        /// includeInactive passes over.
        /// </summary>
        public T GetComponentInChildren<T>() where T : class =>
            GetComponent<T>() ?? transform.children.Select(c => c.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        public bool CompareTag(string tag) => gameObject.tag == tag;

        internal Component Clone(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            copy.awoken = copy.started = false;
            return copy;
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new();
        Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                var (worldPosition, worldRotation) = (position, rotation);
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : parent.rotation.inverse * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : parent.rotation.inverse * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine) => new PlayerLoop.Routine { owner = this, steps = routine }.Step();
    }

    public class ScriptableObject : Object { }
    public class Texture2D : Object { }
    public class Camera : Component { }

    public class TrailRenderer : Component
    {
        public float time = 5;
    }

    public class Canvas
    {
        public static void ForceUpdateCanvases() { }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine(message);
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public Vector3 size = new Vector3(1, 2, 1);
    }

    public class CharacterController : Collider
    {
        public bool isGrounded;

        /// <summary>
        /// Move stops only at the plane y = 0 and passes through every collider, where Unity's
        /// CharacterController is blocked by them.
        /// </summary>
        public void Move(Vector3 motion)
        {
            var p = transform.position + motion;
            isGrounded = p.y < 0;
            if (isGrounded) p.y = 0;
            transform.position = p;
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            foreach (var c in Object.FindObjectsOfType<Collider>().Where(c => c.enabled))
            {
                var o = ray.origin - c.transform.position;
                float[] from = { o.x, o.y, o.z }, dir = { ray.direction.x, ray.direction.y, ray.direction.z }, half = { c.size.x / 2, c.size.y / 2, c.size.z / 2 };
                float enter = float.MinValue, exit = float.MaxValue;
                for (int i = 0; i < 3; i++)
                {
                    float t1 = (-half[i] - from[i]) / dir[i], t2 = (half[i] - from[i]) / dir[i];
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                // A box that holds the origin (enter < 0) is not hit.
                if (enter > 0 && enter <= exit && enter <= maxDistance)
                {
                    maxDistance = enter;
                    hitInfo = new RaycastHit { collider = c, point = ray.GetPoint(enter) };
                }
            }
            return hitInfo.collider != null;
        }
    }

    public class SerializeField : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    public static class PlayerLoop
    {
        internal static List<(Object obj, float at)> destroys = new();
        static List<Routine> routines = new();
        static int frame;

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            float wake;
            int ranInFrame;

            public void Step()
            {
                ranInFrame = frame;
                routines.Remove(this);
                if (!steps.MoveNext()) return;
                wake = steps.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
                routines.Add(this);
            }

            /// <summary>
            /// A routine whose object is inactive waits here and carries on once the object is
            /// active again; Unity stops a GameObject's coroutines when it is deactivated.
            /// </summary>
            public bool Due => ranInFrame < frame && Time.time >= wake && owner.gameObject.activeInHierarchy;
        }

        public static void Tick(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            frame++;
            Awaken();
            foreach (var c in Live().Where(c => !c.started))
            {
                c.started = true;
                Send(c, "Start");
            }
            foreach (var c in Live()) Send(c, "Update");
            foreach (var r in routines.Where(r => r.Due).ToArray()) r.Step();
            foreach (var c in Live()) Send(c, "LateUpdate");
            foreach (var d in destroys.Where(d => Time.time >= d.at).ToArray())
            {
                destroys.Remove(d);
                Object.GameObjectOf(d.obj).Remove();
            }
        }

        internal static void Awaken()
        {
            foreach (var c in Live().Where(c => !c.awoken))
            {
                c.awoken = true;
                Send(c, "Awake");
            }
        }

        static MonoBehaviour[] Live() => Object.FindObjectsOfType<MonoBehaviour>();

        static void Send(MonoBehaviour c, string message)
        {
            for (var t = c.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
                if (m != null)
                {
                    m.Invoke(c, null);
                    return;
                }
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        static Scene active;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => active;

        /// <summary>
        /// The scene changes at once inside this call, whereas Unity's LoadScene completes in the
        /// next frame.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            foreach (var g in GameObject.all.Where(g => g.transform.parent == null && !g.kept).ToArray()) g.Remove();
            active = new Scene { name = sceneName };
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
            PlayerLoop.Awaken();
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Button : Component
    {
        public UnityEvent onClick = new();
    }

    public class ScrollRect : Component
    {
        public Vector2 normalizedPosition;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        public string text = "";
    }
}
