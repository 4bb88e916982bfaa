// Stand-in for the Unity engine (UnityEngine): the object model (Object, GameObject, Component,
// Behaviour, MonoBehaviour, ScriptableObject, Transform), coroutines, Invoke and the attributes the
// scripts use. Not Unity's code: a plain replacement written from the game's calls. The frame loop
// that drives it is in UnityHost.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal static int lastId;
        internal int id = ++lastId;
        internal bool destroyed;
        private string _name;

        public virtual string name { get => _name ?? GetType().Name; set => _name = value; }
        public int GetInstanceID() => id;
        public override string ToString() => name;
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => id;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        internal Object CloneRaw() { var c = (Object)MemberwiseClone(); c.id = ++lastId; return c; }

        public static void Destroy(Object obj, float t = 0f) => Engine.Destroy(obj, t);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Marks the whole root hierarchy as kept even when called on a child object, whereas
            // Unity applies DontDestroyOnLoad only to root GameObjects or components on them and
            // just logs a warning for anything deeper in a hierarchy.
            if (go != null) go.transform.root.gameObject.kept = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Engine.LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.comps) if (c is T t) return t;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.LiveObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.comps.OfType<T>()).ToArray();

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, null, null, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Engine.Clone(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Engine.Clone(original, position, rotation, parent);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the object, whereas Unity's CreateInstance also runs the new instance's
        /// Awake and OnEnable, so any set-up placed in those methods of a ScriptableObject does not
        /// happen here.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal Transform tr;
        internal bool active = true, prefab, kept;
        private readonly HashSet<Type> adding = new HashSet<Type>();

        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when a tag that is not
        /// defined in the project is assigned, and logs an error when CompareTag is given such a
        /// tag.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            tr = new Transform { go = this };
            comps.Add(tr);
            Engine.Register(this);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);
        internal bool IsPrefab => tr.root.gameObject.prefab;

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            Engine.ActiveChanged(this, was);
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            adding.Add(type);
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!r.type.IsAbstract && !adding.Contains(r.type) && GetComponent(r.type) == null) AddComponent(r.type);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            comps.Add(c);
            adding.Remove(type);
            Engine.ComponentAdded(c);
            return c;
        }

        public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() { foreach (Component c in comps) if (c is T t) return t; return default; }
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }
        private static void Collect<T>(GameObject go, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.comps.OfType<T>());
            foreach (Transform child in go.tr.children.ToArray()) Collect(child.gameObject, found, includeInactive);
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = tr; t != null; t = t.parent)
            {
                // Walks inactive ancestors too and returns their components, whereas Unity's
                // parameterless GetComponentInParent only returns components found on active
                // GameObjects.
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>Calls the named method on every script of this object, private ones too.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // Delivers to scripts even when this GameObject is inactive, whereas Unity sends no
            // messages to inactive objects.
            foreach (Component c in comps.ToArray())
                if (c is MonoBehaviour && !c.destroyed) Engine.Call(c, methodName, value, value != null);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken;

        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; } }
        public GameObject gameObject => go;
        public Transform transform => go.tr;
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.tag == t;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public void SendMessage(string methodName, object value = null) => go.SendMessage(methodName, value);

        /// <summary>Lets a stand-in component give its copy fresh collections after Instantiate.</summary>
        internal virtual void OnCloned() { }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool started;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (awoken && go.activeInHierarchy && !go.IsPrefab) Engine.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => _enabled && go.activeInHierarchy;
        internal override void OnCloned() { started = false; }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) =>
            Engine.StartCoroutine(this, (IEnumerator)Engine.Find(GetType(), methodName, 0).Invoke(this, null), methodName);
        public void StopCoroutine(string methodName) => Engine.StopCoroutines(c => c.owner == this && c.name == methodName);
        public void StopAllCoroutines() => Engine.StopCoroutines(c => c.owner == this);
        public void Invoke(string methodName, float time) => Engine.Schedule(this, () => Engine.Call(this, methodName), time);
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string name;
        internal bool done, endOfFrame;
        internal int readyFrame;
        internal double readyTime;
        internal Coroutine waitFor;
    }

    public enum Space { World, Self }

    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 lp;
        private Quaternion lr = Quaternion.identity;
        private Vector3 ls = Vector3.one;

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root => parentT == null ? this : parentT.root;

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 wp = position, wsc = lossyScale;
            Quaternion wr = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (!worldPositionStays) return;
            position = wp;
            rotation = wr;
            localScale = p == null ? wsc : Divide(wsc, p.lossyScale);
        }

        public Vector3 position
        {
            get => parentT == null ? lp : parentT.TransformPoint(lp);
            set => lp = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? lr : parentT.rotation * lr;
            set => lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p) => Divide(Quaternion.Inverse(rotation) * (p - position), lossyScale);
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
            position += relativeTo == Space.World ? translation : rotation * translation;
        public void Rotate(float xAngle, float yAngle, float zAngle) => lr = Normal(lr * Quaternion.Euler(xAngle, yAngle, zAngle));
        public void Rotate(Vector3 axis, float angle) => lr = Normal(lr * Quaternion.AngleAxis(angle, axis));

        internal static Quaternion Normal(Quaternion q)
        {
            float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }
        private static float Div(float a, float b) => b == 0f ? 0f : a / b;
        private static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z));
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type type;
        /// <summary>
        /// Takes a single type, whereas Unity's RequireComponent also has constructors taking two
        /// or three required types.
        /// </summary>
        public RequireComponent(Type requiredComponent) { type = requiredComponent; }
    }
}
