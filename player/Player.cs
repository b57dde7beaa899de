/*
 * Runs the game headless from text commands. Main picks a data folder and Start resets Engine,
 * registers the scenes and loads the splash scene. Each stdin line then goes to Run, which
 * performs one command and advances one Engine frame. Show, Click, Link, Swipe and Drag all work
 * from one depth-first walk of visible objects, and Label names controls from their own texts so
 * commands can find them by substring.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The console player: starts the game as Unity would, then reads one command a line and runs frames.
/// </summary>
public static class Player
{
    static void Main(string[] args)
    {
        // Uses the argument after --data. If --data is absent or is the last argument, the folder
        // .story-game in the user's profile is used.
        int data = Array.IndexOf(args, "--data");
        Start(data >= 0 && data + 1 < args.Length ? args[data + 1]
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".story-game"));
        string line;
        while ((line = Console.ReadLine()) != null) Run(line);
    }

    /// <summary>The [RuntimeInitializeOnLoadMethod] methods run, then the first scene loads.</summary>
    public static void Start(string dataFolder)
    {
        // Registration comes after the reset and before Engine.Start, so the first scene's builder
        // is known when that scene loads.
        Engine.Reset(dataFolder, Path.Combine(AppContext.BaseDirectory, "Resources"));
        Scenes.Register();
        Engine.Start(typeof(StoryScreen).Assembly, "Scene_Splash");
        Engine.Frame();
    }

    public static void Run(string line)
    {
        // Splits at the first space only, so the argument keeps inner spaces. For example, "click
        // Chapter 1" gives command click and argument "Chapter 1".
        var parts = line.Trim().Split(new[] { ' ' }, 2);
        string argument = parts.Length > 1 ? parts[1].Trim() : string.Empty;
        switch (parts[0])
        {
            // Blank lines and unknown commands return without running a frame. A bad number or key
            // name makes float.Parse or Enum.Parse throw out of Run.
            case "": return;
            case "show": Show(); break;
            case "click": Click(argument); break;
            case "link": Link(argument); break;
            case "swipe": Swipe(argument == "left" ? -200 : 200); break;
            case "tap": Swipe(0); break;
            case "drag": Drag(float.Parse(argument)); break;
            case "key": Input.keysDown.Add((KeyCode)Enum.Parse(typeof(KeyCode), argument, true)); break;
            // Subtracts one because the frame after the switch also counts. If Time.frameSeconds
            // were 0.25, "wait 1" would run ceil(4) - 1 = 3 frames here plus that one, 4 in all.
            case "wait": Frames((int)Math.Ceiling(float.Parse(argument) / Time.frameSeconds) - 1); break;
            default: Console.WriteLine("unknown command: " + parts[0]); return;
        }
        Engine.Frame();
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.Frame();
    }

    // What a person sees: active objects, not under a disabled canvas.
    static IEnumerable<GameObject> Visible(GameObject go)
    {
        var canvas = go.GetComponent<Canvas>();
        // An inactive object or a disabled Canvas hides its whole subtree, because the walk stops
        // before reaching its children.
        if (!go.activeSelf || canvas && !canvas.enabled) yield break;
        yield return go;
        foreach (Transform child in go.transform)
            foreach (var inner in Visible(child.gameObject)) yield return inner;
    }

    /// <summary>
    /// ToList copies the roots first, so listeners that Click or Link invoke mid-walk cannot change
    /// the list being enumerated.
    /// </summary>
    static IEnumerable<GameObject> Visible() { return Engine.roots.ToList().SelectMany(Visible); }

    static Selectable Owner(Transform t)
    {
        for (; t != null; t = t.parent)
            if (t.GetComponent<Selectable>()) return t.GetComponent<Selectable>();
        return null;
    }

    // A button's own texts; a button inside another is named after it too: "Chapter 1 > Unlock".
    static string Label(GameObject go)
    {
        var own = go.GetComponent<Selectable>();
        var outer = Owner(go.transform.parent);
        // Only texts whose nearest Selectable is this object count, which keeps a nested button's
        // text out of its outer button's label. The search for an outer owner starts at the
        // parent. Rich text tags are stripped.
        return (outer ? Label(outer.gameObject) + " > " : "") + string.Join(" ", go.GetComponentsInChildren<TMP_Text>()
            .Where(t => t.isActiveAndEnabled && t.text.Length > 0 && Owner(t.transform) == own).Select(t => HtmlRemoval.StripTags(t.text).Trim()));
    }

    static void Show()
    {
        Console.WriteLine("== " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + " ==");
        foreach (var go in Visible())
        {
            var button = go.GetComponent<Button>();
            var toggle = go.GetComponent<Toggle>();
            var text = go.GetComponent<TMP_Text>();
            var image = go.GetComponent<Image>();
            // Checks run button, then toggle, text and image. A text inside a Selectable is
            // skipped because it already appears in that control's label.
            if (button) Console.WriteLine("[" + Label(go) + "]" + (button.interactable ? "" : " (disabled)"));
            else if (toggle) Console.WriteLine(Label(go) + ": " + (toggle.isOn ? "on" : "off"));
            else if (text && text.enabled && text.text.Length > 0 && !Owner(go.transform)) Console.WriteLine(text.text);
            else if (image && image.enabled && image.sprite) Console.WriteLine("(image: " + image.sprite.name + ")");
        }
    }

    static void Click(string label)
    {
        foreach (var go in Visible())
        {
            var button = go.GetComponent<Button>();
            var toggle = go.GetComponent<Toggle>();
            // The match is a case-sensitive substring test, and the first visible match in walk
            // order wins. An empty label matches every control. A disabled or non-interactable
            // match is passed over and the search goes on.
            if ((!button && !toggle) || !Label(go).Contains(label)) continue;
            if (button && button.enabled && button.interactable) { button.onClick.Invoke(); return; }
            if (toggle && toggle.interactable) { toggle.isOn = !toggle.isOn; return; }
        }
        Console.WriteLine("nothing to click: " + label);
    }

    // Taps the text link through the text's pointer click handlers.
    static void Link(string id)
    {
        foreach (var text in Visible().Select(g => g.GetComponent<TMP_Text>()).Where(t => t))
        {
            // Finds the link by its ID in the text's link info. Only the first visible text
            // holding that ID is clicked.
            int index = Array.FindIndex(text.textInfo.linkInfo, link => link.GetLinkID() == id);
            if (index < 0) continue;
            var pointer = new PointerEventData(EventSystem.current) { position = TMP_TextUtilities.LinkPosition(text, index) };
            foreach (var handler in text.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(pointer);
            return;
        }
        Console.WriteLine("no link: " + id);
    }

    // Press in the active swipe area, move (or not) and release, through Input.
    static void Swipe(float dx)
    {
        var area = Visible().Select(g => g.GetComponent<Swipe>()).FirstOrDefault(s => s);
        if (!area) { Console.WriteLine("no swipe area"); return; }
        Vector3 start = area.transform.position;
        // The press frame puts the pointer on the swipe area's position and the next frame moves
        // it by dx. The release flags are left for the frame Run runs afterwards, so a swipe or
        // tap spans three frames.
        Input.mouseDown = Input.mouseHeld = true;
        Input.mousePosition = start;
        Engine.Frame();
        Input.mousePosition = start + new Vector3(dx, 0);
        Engine.Frame();
        Input.mouseHeld = false;
        Input.mouseUp = true;
    }

    // A pointer drag over the story, through the pointer handlers.
    static void Drag(float dy)
    {
        var handler = Visible().SelectMany(g => g.GetComponents<IBeginDragHandler>()).FirstOrDefault();
        if (handler == null) { Console.WriteLine("nothing to drag"); return; }
        // Starts at (540, 960) and moves dy in five equal steps, running a frame after each. For
        // example, "drag 500" ends at y 1460, then OnEndDrag and Run's own frame follow.
        var pointer = new PointerEventData(EventSystem.current) { position = new Vector2(540, 960) };
        (handler as IPointerDownHandler)?.OnPointerDown(pointer);
        handler.OnBeginDrag(pointer);
        for (int step = 0; step < 5; step++)
        {
            pointer.position += new Vector2(0, dy / 5);
            (handler as IDragHandler)?.OnDrag(pointer);
            Engine.Frame();
        }
        (handler as IEndDragHandler)?.OnEndDrag(pointer);
    }
}
