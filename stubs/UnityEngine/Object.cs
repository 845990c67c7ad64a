// Stand-in for the Unity engine: objects, game objects, components and the transform tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public string name
        {
            get { return this is Component c ? c.gameObject.name : objectName; }
            set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
        }

        static bool Alive(Object o) { return !(o is null) && !o.destroyed; }
        // As with the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) { return ReferenceEquals(a, b) || (!Alive(a) && !Alive(b)); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return Alive(o); }
        public override bool Equals(object o) { return base.Equals(o); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static T Instantiate<T>(T original) where T : Object
        {
            var go = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<object, object>();
            // The clone keeps the original's name here, where Unity adds "(Clone)" to the root
            // clone's name.
            var clone = Clone(go.transform, map).gameObject;
            foreach (var pair in map.ToList())
                if (pair.Key is Component k && !(k is Transform)) CopyFields(k, pair.Value, map);
            clone.scene = SceneManager.Target;
            clone.scene?.roots.Add(clone);
            return (T)map[original];
        }

        static Transform Clone(Transform t, Dictionary<object, object> map)
        {
            var go = new GameObject(t.gameObject.name, (Scene)null, t.GetType()) { tag = t.gameObject.tag, active = t.gameObject.active };
            map[t.gameObject] = go;
            var ct = go.transform;
            ct.localPosition = t.localPosition;
            ct.localScale = t.localScale;
            if (t is RectTransform r) { ((RectTransform)ct).sizeDelta = r.sizeDelta; ((RectTransform)ct).pivot = r.pivot; }
            map[t] = ct;
            foreach (var comp in t.gameObject.components.Where(x => !(x is Transform)))
            {
                var cc = (Component)Activator.CreateInstance(comp.GetType(), true);
                cc.gameObject = go;
                go.components.Add(cc);
                map[comp] = cc;
            }
            foreach (var child in t.children)
                Clone(child, map).SetParent(ct, false);
            return ct;
        }

        // Serialized fields are copied as the engine copies them: references into the original tree point at the clone,
        // lists and plain data are copied, other objects are shared.
        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var type = from.GetType(); type != typeof(Component) && type != typeof(object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsEngineType(type) || f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.Name.Contains("k__BackingField"))
                            f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static bool IsEngineType(Type t) { return t.Namespace != null && t.Namespace.StartsWith("UnityEngine"); }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v is Delegate || v.GetType().IsValueType) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Array a)
            {
                var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            if (v is IList l && v.GetType().IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (var x in l) nl.Add(CopyValue(x, map));
                return nl;
            }
            if (IsEngineType(v.GetType()) || v.GetType().IsDefined(typeof(SerializableAttribute)))
            {
                var n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(v.GetType());
                CopyFields(v, n, map);
                return n;
            }
            return v;
        }

        // Takes effect at the frame's end.
        public static void Destroy(Object o)
        {
            if (Alive(o)) Engine.ToDestroy.Add(o);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Engine.Objects().SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        }
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        internal bool active = true;
        internal List<Component> components = new List<Component>();
        internal Scene scene;
        public Transform transform { get; private set; }

        public GameObject(string name, params Type[] types) : this(name, SceneManager.Target, types.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform))
        {
            foreach (var t in types.Where(x => !typeof(Transform).IsAssignableFrom(x))) AddComponent(t);
        }

        internal GameObject(string name, Scene scene, Type transformType)
        {
            this.name = name;
            AddComponent(transformType);
            transform = (Transform)components[0];
            this.scene = scene;
            scene?.roots.Add(this);
        }

        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        /// <summary>
        /// The stub only sets the flag and tells no component; Unity calls OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value) { active = value; }

        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public T GetComponentInChildren<T>()
        {
            var c = GetComponent<T>();
            if (c != null) return c;
            foreach (var child in transform.children.Where(x => x.gameObject.active))
            {
                c = child.gameObject.GetComponentInChildren<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
        /// <summary>
        /// A tag that is not defined just finds nothing here, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag) { return Engine.Objects().FirstOrDefault(g => g.tag == tag); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        // World position is the parent's plus the local one.
        public Vector3 position
        {
            // The parent's rotation and scale are ignored, unlike Unity, which applies both.
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            var world = position;
            var scene = gameObject.scene ?? Root().gameObject.scene;
            if (parent != null) parent.children.Remove(this);
            else scene?.roots.Remove(gameObject);
            parent = p;
            if (p != null) p.children.Add(this);
            else scene?.roots.Add(gameObject);
            gameObject.scene = p == null ? scene : null;
            if (worldPositionStays) position = world;
        }

        internal Transform Root() { return parent == null ? this : parent.Root(); }

        /// <summary>
        /// The stub matches only direct children by exact name; Unity also follows paths such as
        /// "a/b".
        /// </summary>
        public Transform Find(string n) { return children.FirstOrDefault(c => c.gameObject.name == n); }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public void SetAsLastSibling()
        {
            var list = parent != null ? (IList)parent.children : gameObject.scene?.roots;
            if (list == null) return;
            list.Remove(parent != null ? (object)this : gameObject);
            list.Add(parent != null ? (object)this : gameObject);
        }

        /// <summary>
        /// The stub undoes only the position and leaves vectors unchanged, where Unity also undoes
        /// rotation and scale.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 p) { return p - position; }
        public Vector3 InverseTransformVector(Vector3 v) { return v; }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public Vector2 sizeDelta;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        /// <summary>
        /// The stub treats sizeDelta as the whole size and anchoredPosition as localPosition. In
        /// Unity both are measured from the anchors, so they match this only when all anchors meet
        /// at one point.
        /// </summary>
        public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) sizeDelta.x = size;
            else sizeDelta.y = size;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is ignored, so AddComponent never adds the required component; Unity adds it.
        /// </summary>
        public RequireComponent(Type type) { }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
