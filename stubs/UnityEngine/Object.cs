// Stand-in for Unity's UnityEngine object model (Object, GameObject, Component, Transform,
// RectTransform, Behaviour, MonoBehaviour): a plain engine for the console player, not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] private string m_Name;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        public override string ToString() { return name; }

        // A destroyed object equals null and is false, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !(o is null) && !o.destroyed; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.Clone(original, parent); }
        public static void Destroy(Object obj) { Engine.Destroy(obj); }
        public static void DontDestroyOnLoad(Object target) { Engine.Keep(target); }
        public static T FindObjectOfType<T>() where T : Object { return Engine.LiveComponents().OfType<T>().FirstOrDefault(); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_Active = true;
        internal bool isRoot;
        public string tag = "Untagged";

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            // Gives every new object a RectTransform as its first component, which transform
            // returns; in Unity a new GameObject gets a plain Transform.
            AddComponent(typeof(RectTransform));
            Engine.Created(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_Active; } }
        public bool activeInHierarchy
        {
            get { return m_Active && (transform.parent == null ? isRoot : transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            m_Active = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(require.m_Type) == null) AddComponent(require.m_Type);
            }
            var component = (Component)Activator.CreateInstance(type, true);
            Engine.FillSerialized(component);
            component.go = this;
            components.Add(component);
            if (activeInHierarchy) Engine.Refresh(component);
            return component;
        }

        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(c => !(c as Object).destroyed); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public T[] GetComponentsInChildren<T>() { return Engine.Walk(this).SelectMany(g => g.GetComponents<T>()).ToArray(); }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default(T);
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform.children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // An unknown tag just yields an empty array here, unlike Unity, which throws for a tag
            // that is not defined.
            return Engine.LiveObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        [NonSerialized] internal bool awoken, started, live;

        // A destroyed component's gameObject and transform throw, as in Unity.
        public GameObject gameObject { get { return Live().go; } }
        public Transform transform { get { return Live().go.transform; } }
        public string tag { get { return go.tag; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }

        Component Live()
        {
            if (destroyed) throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
            return this;
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { if (m_Enabled != value) { m_Enabled = value; Engine.Refresh(this); } }
        }
        public bool isActiveAndEnabled { get { return m_Enabled && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
        public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(c => c.routine == routine); }
        public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(c => c == routine); }
        public void StopAllCoroutines() { Engine.StopCoroutines(c => c.owner == this); }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return m_Parent; } set { SetParent(value); } }

        /// <summary>
        /// worldPositionStays is ignored: localPosition is kept, so the world position shifts with
        /// the new parent, whereas Unity by default adjusts the local values to keep the world
        /// position.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (m_Parent != null) m_Parent.children.Remove(this);
            else Engine.roots.Remove(go);
            m_Parent = newParent;
            go.isRoot = false;
            if (newParent != null) newParent.children.Add(this);
            Engine.Refresh(go);
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public int GetSiblingIndex() { return m_Parent == null ? Engine.roots.IndexOf(go) : m_Parent.children.IndexOf(this); }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public Vector3 localPosition
        {
            get { return ((RectTransform)this).anchoredPosition; }
            set { ((RectTransform)this).anchoredPosition = value; }
        }
        public Vector3 position
        {
            // Sums the parents' positions only, ignoring their scale and rotation, which Unity
            // applies when turning local into world space.
            get { return (m_Parent == null ? Vector3.zero : m_Parent.position) + localPosition; }
            set { localPosition = value - (m_Parent == null ? Vector3.zero : m_Parent.position); }
        }
    }

    public class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }

        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;

        public Rect rect { get { return new Rect(0, 0, sizeDelta.x, sizeDelta.y); } }

        /// <summary>
        /// Only moves and sizes along one axis as if the pivot were centred; Unity also sets that
        /// axis's anchors to the chosen parent edge.
        /// </summary>
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            float offset = inset + size * 0.5f;
            switch (edge)
            {
                case Edge.Left: anchoredPosition.x = offset; sizeDelta.x = size; break;
                case Edge.Right: anchoredPosition.x = -offset; sizeDelta.x = size; break;
                case Edge.Top: anchoredPosition.y = -offset; sizeDelta.y = size; break;
                case Edge.Bottom: anchoredPosition.y = offset; sizeDelta.y = size; break;
            }
        }
    }
}
