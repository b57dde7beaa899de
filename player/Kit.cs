/*
 * Builds Unity objects in code. Node makes a sized object under an optional parent. Add and With
 * attach components and fill their fields from alternating name and value arguments through
 * Engine.Set. Text, Image, Button and Toggle combine these into ready UI pieces, adding a
 * persistent listener when given a target.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds scene and prefab objects in code, as Unity's scene files would hold them: objects,
/// components, inspector fields (set by name) and the listeners wired in the inspector.
/// </summary>
static class Kit
{
    /// <summary>
    /// Parents the object before sizing and activating it. The cast requires the new object's
    /// transform to be a RectTransform, and width and height become its sizeDelta.
    /// </summary>
    public static GameObject Node(string name, Transform parent = null, float width = 0, float height = 0, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent);
        ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
        go.SetActive(active);
        return go;
    }

    /// <summary>Adds a component and sets its inspector fields: name, value, name, value...</summary>
    public static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        // Reuses a component of type T already on the object, so a second Add for one type on one
        // object sets fields on that component instead of adding another.
        var component = go.GetComponent<T>() ?? go.AddComponent<T>();
        return With(component, fields);
    }

    public static T With<T>(T target, params object[] fields)
    {
        // Arguments are read in pairs, a name at each even index and its value after it, and each
        // pair goes to Engine.Set in order. An odd count makes fields[i + 1] throw on the last
        // name.
        for (int i = 0; i < fields.Length; i += 2) Engine.Set(target, (string)fields[i], fields[i + 1]);
        return target;
    }

    public static TextMeshProUGUI Text(Transform parent, string name, string text = "", float width = 900, bool active = true)
    {
        var label = Add<TextMeshProUGUI>(Node(name, parent, width, 0, active));
        label.text = text;
        return label;
    }

    public static Image Image(Transform parent, string name, Sprite sprite = null, float width = 100, float height = 100, bool active = true)
    {
        var image = Add<Image>(Node(name, parent, width, height, active));
        image.sprite = sprite;
        return image;
    }

    public static Button Button(Transform parent, string label, Object target = null, string method = null, object argument = null)
    {
        var button = Add<Button>(Node(label, parent, 600, 120));
        // The Image sits on the button's own object, so the Label child created next is its first
        // child, which LabelOf relies on.
        Add<Image>(button.gameObject).sprite = Sprite("UI/Button");
        Text(button.transform, "Label", label, 560);
        if (target != null) button.onClick.AddPersistentListener(target, method, argument);
        return button;
    }

    public static Toggle Toggle(Transform parent, string label, Object target, string method, object argument = null, ToggleGroup group = null)
    {
        var toggle = Add<Toggle>(Node(label, parent, 600, 100));
        toggle.group = group;
        Text(toggle.transform, "Label", label, 560);
        if (target != null) toggle.onValueChanged.AddPersistentListener(target, method, argument);
        return toggle;
    }

    /// <summary>
    /// Reads the first child's text, so it suits objects built by Button or Toggle, whose first
    /// child is the Label.
    /// </summary>
    public static TextMeshProUGUI LabelOf(Component button) { return button.transform.GetChild(0).GetComponent<TextMeshProUGUI>(); }

    public static Sprite Sprite(string path) { return Resources.Load<Sprite>(path); }
    public static Sprite[] Sprites(string path) { return Resources.LoadAll<Sprite>(path); }
    public static AudioClip Clip(string path) { return Resources.Load<AudioClip>(path); }
    /// <summary>
    /// Gives a straight two-key curve. For example, Curve(0.3f, 0, 1) rises from 0 at time 0 to 1
    /// at 0.3 seconds.
    /// </summary>
    public static AnimationCurve Curve(float seconds, float from, float to) { return new AnimationCurve(new Keyframe(0, from), new Keyframe(seconds, to)); }
}
