// Stand-in for Unity's uGUI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems) and its
// layout: plain versions of the members the game and the console player call, not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>A listener wired in the inspector: a target and a method name, copied by Instantiate.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] protected List<Delegate> runtime = new List<Delegate>();

        /// <summary>Stand-in only: what the inspector's listener list holds.</summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
        }

        // An exception thrown by a listener is logged and the other listeners still run.
        protected void InvokeAll(object[] args)
        {
            foreach (var call in m_PersistentCalls.ToList())
            {
                if (!call.target) continue;
                var given = call.argument != null ? new[] { call.argument } : args;
                var method = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .First(m => m.Name == call.methodName && m.GetParameters().Length <= given.Length);
                Run(() => method.Invoke(call.target, given.Take(method.GetParameters().Length).ToArray()));
            }
            foreach (var listener in runtime.ToList()) Run(() => listener.DynamicInvoke(args));
        }

        static void Run(Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { runtime.Add(call); }
        public void RemoveListener(UnityAction call) { runtime.Remove(call); }
        public void Invoke() { InvokeAll(new object[0]); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { runtime.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { runtime.Remove(call); }
        public void Invoke(T0 arg0) { InvokeAll(new object[] { arg0 }); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get { return Object.FindObjectOfType<EventSystem>(); } }

        // No raycasters stand behind this stand-in, so nothing is hit.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { }
    }

    public class PointerEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        [SerializeField] private Material m_Material;

        public Material material
        {
            // With no material set, this stub makes and keeps a new material for this Graphic,
            // named Default UI Material. Unity instead returns the shared default UI material.
            get { return m_Material ? m_Material : (m_Material = new Material("Default UI Material")); }
            set { m_Material = value; }
        }
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group;
        [SerializeField] private bool m_IsOn;

        // A change invokes onValueChanged; turning on one toggle of a group turns the others off first.
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                // Only toggles under the group's own transform are found here. Unity's ToggleGroup
                // instead keeps a list of the toggles registered to it, wherever they sit.
                if (value && group)
                    foreach (var other in group.transform.GetComponentsInChildren<Toggle>())
                        if (other != this && other.group == group) other.isOn = false;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : MonoBehaviour { }

    public class ScrollRect : MonoBehaviour
    {
        /// <summary>
        /// A plain field in this stub, so setting it moves no content. Unity's ScrollRect computes
        /// this value from the content, and its setter moves the content.
        /// </summary>
        public Vector2 normalizedPosition = new Vector2(0, 1);
        public float verticalNormalizedPosition
        {
            get { return normalizedPosition.y; }
            set { normalizedPosition.y = value; }
        }
    }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredHeight = -1;
        public float minHeight = -1;
        public bool ignoreLayout;
    }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new RectOffset();
    }

    public class VerticalLayoutGroup : LayoutGroup
    {
        public bool childControlHeight = true;
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode verticalFit;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// The argument is ignored and layout runs over every root. Unity rebuilds only the given
        /// root and the elements under it.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { Layout.Run(); }
    }

    public static class LayoutUtility
    {
        public static float GetPreferredHeight(RectTransform rect) { return Layout.PreferredHeight(rect); }
    }
}

namespace UnityEngine
{
    using UnityEngine.UI;

    /// <summary>A plain stand-in for Unity's layout system, run once a frame.</summary>
    internal static class Layout
    {
        static bool Counts(Transform child)
        {
            var element = child.GetComponent<LayoutElement>();
            return child.gameObject.activeSelf && !(element && element.enabled && element.ignoreLayout);
        }

        internal static float PreferredHeight(RectTransform rect)
        {
            var element = rect.GetComponent<LayoutElement>();
            if (element && !element.enabled) element = null;
            var text = rect.GetComponent<TMP_Text>();
            var group = rect.GetComponent<LayoutGroup>();
            float height;
            if (element && element.preferredHeight >= 0) height = element.preferredHeight;
            else if (text && text.enabled) height = text.preferredHeight;
            else if (group && group.enabled)
                height = group.padding.top + group.padding.bottom + rect.children.Where(Counts).Sum(c => PreferredHeight((RectTransform)c));
            else height = rect.sizeDelta.y;
            return element ? Mathf.Max(height, element.minHeight) : height;
        }

        internal static void Run()
        {
            foreach (var root in Engine.roots.ToList()) Fit(root.transform);
        }

        static void Fit(Transform node)
        {
            if (!node.gameObject.activeSelf) return;
            foreach (Transform child in node) Fit(child);
            var fitter = node.GetComponent<ContentSizeFitter>();
            var rect = (RectTransform)node;
            if (fitter && fitter.enabled && fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize)
                rect.sizeDelta.y = PreferredHeight(rect);
            var group = node.GetComponent<VerticalLayoutGroup>();
            if (!group || !group.enabled) return;
            float y = -group.padding.top;
            // Children are stacked down from the top padding with no spacing, alignment or width
            // control. Unity's VerticalLayoutGroup also applies its spacing and child alignment.
            foreach (RectTransform child in node.children.Where(Counts))
            {
                if (group.childControlHeight) child.sizeDelta.y = PreferredHeight(child);
                child.anchoredPosition.y = y;
                y -= child.sizeDelta.y;
            }
        }
    }
}
