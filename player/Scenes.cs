/*
 * Defines every scene and prefab the game uses as builder functions handed to Engine. Register
 * records the prefab builders first, then maps each scene name to a builder; Scene_Home shares
 * Title's builder and the two galleries share GalleryScene. Each builder creates nodes with Kit,
 * fills component fields by name and wires button, toggle and swipe listeners, setting each cross
 * reference once both ends exist. Story-only prefabs are registered from inside Story while it
 * fills StoryScreen, and the text panel prefab registered here becomes the glossary loader's
 * template.
 */
using Rating;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Kit;

/// <summary>
/// The game's scenes and prefabs, built in code as Unity's scene and prefab files would hold them.
/// </summary>
static class Scenes
{
    public static void Register()
    {
        // Prefabs are registered before any scene, and ChapterSelectScene later loads
        // Prefabs/ChapterButton by that same path.
        RegisterPrefabs();
        Engine.RegisterScene("Scene_Splash", Splash);
        Engine.RegisterScene("Scene_Title", Title);
        Engine.RegisterScene("Scene_Home", Title);
        Engine.RegisterScene("Scene_ChapterSelect", ChapterSelectScene);
        Engine.RegisterScene("Story Mode", Story);
        // Both gallery scenes use one builder, differing only in component type, resource folder
        // and the name passed as m_userPreferenceField.
        Engine.RegisterScene("Scene_Gallery", () => GalleryScene<Gallery>("FullImages/", "FullImages"));
        Engine.RegisterScene("Scene_Characters", () => GalleryScene<CharacterGallery>("Characters/", "Characters"));
    }

    static void RegisterPrefabs()
    {
        Engine.RegisterPrefab("Prefabs/SoundManager", () =>
        {
            var go = Node("SoundManager");
            go.tag = "SoundManager";
            // The same menu clip is mapped to each of the five menu scene names. Story Mode and
            // Scene_Splash get no entry.
            var music = new SceneNameMusicDictionary();
            foreach (var scene in new[] { "Scene_Title", "Scene_Home", "Scene_ChapterSelect", "Scene_Gallery", "Scene_Characters" })
                music.Add(scene, Clip("Music/Menu"));
            // Each sound category gets its own AudioSource on a child node, so music, story
            // effects and interface sounds play from separate sources.
            Add<SoundManager>(go, "musicSource", Add<AudioSource>(Node("Music", go.transform)),
                "storySfxSource", Add<AudioSource>(Node("Story Sounds", go.transform)),
                "interfaceSfxSource", Add<AudioSource>(Node("Interface Sounds", go.transform)),
                "sceneNameMusicMap", music);
            return go;
        });

        // Keeps the TextPanel component of the registered prefab, because the glossary prefab
        // below needs it as its panel template.
        var textPanel = Engine.RegisterPrefab("Prefabs/TextPanel", () =>
        {
            var go = Node("TextPanel", null, 900, 0);
            Add<VerticalLayoutGroup>(go);
            Add<ContentSizeFitter>(go).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            var text = Text(go.transform, "Text");
            // The border starts inactive and holds the Close button, whose listener calls the
            // panel's Close.
            var border = Node("Border", go.transform, 900, 0, false);
            var panel = Add<TextPanel>(go, "_text", text, "_border", Add<Image>(border));
            Button(border.transform, "Close", panel, "Close");
            return go;
        }).GetComponent<TextPanel>();

        Engine.RegisterPrefab("Prefabs/GlossaryManager", () =>
        {
            var go = Node("GlossaryManager");
            // The glossary canvas starts inactive, and the GlossaryButtonHelper on it handles
            // Close and Home. GlossaryManager gets the canvas, the scroll view and a TextLoader
            // that fills Content from the Glossary text using the text panel template.
            var canvas = Node("Glossary", go.transform, 1080, 1920, false);
            Add<Canvas>(canvas);
            var helper = Add<GlossaryButtonHelper>(canvas);
            Text(canvas.transform, "Title", "Glossary");
            var scroll = Add<ScrollRect>(Node("Scroll View", canvas.transform, 1080, 1500));
            var content = Node("Content", scroll.transform, 1080, 0);
            Add<VerticalLayoutGroup>(content);
            Add<DisableOffscreenChildren>(content, "scrollRect", scroll);
            Button(canvas.transform, "Close", helper, "CloseGlossary");
            Button(canvas.transform, "Home", helper, "CloseGlossaryGoHome");
            var loader = Add<TextLoader>(go, "_textAsset", Resources.Load<TextAsset>("Glossary"), "_textPanelTemplate", textPanel, "_content", content.transform);
            Add<GlossaryManager>(go, "_glossaryTextLoader", loader, "_glossaryCanvas", canvas.GetComponent<Canvas>(), "_scrollRect", scroll);
            return go;
        });

        Engine.RegisterPrefab("Prefabs/PauseManager", () =>
        {
            var go = Node("PauseManager");
            go.tag = "PauseManager";
            var menu = Node("Pause Menu", go.transform, 1080, 1920, false);
            Add<Canvas>(menu);
            var helper = Add<OptionsButtonHelper>(menu);
            Text(menu.transform, "Title", "Options");
            var fontSize = Node("Font Size", menu.transform);
            // The option, its ToggleGroup, a button labelled Medium and the size toggles all live
            // on the Font Size node.
            var option = Add<FontSizeOption>(fontSize);
            var group = Add<ToggleGroup>(fontSize);
            var sizeButton = Button(fontSize.transform, "Medium");
            var sizeToggles = new System.Collections.Generic.List<Toggle>();
            // Makes one toggle per entry of _fontLabelSizeMap, labelled with its key with
            // underscores turned into spaces. Each toggle passes its index i to SetFontSizeIndex,
            // and the shared group allows one toggle on at a time.
            for (int i = 0; i < FontSizeOption._fontLabelSizeMap.Count; i++)
                sizeToggles.Add(Toggle(fontSize.transform, FontSizeOption._fontLabelSizeMap.Keys[i].ToString().Replace("_", " "), option, "SetFontSizeIndex", i, group));
            // _buttonText is the Medium button's Label child, found through LabelOf.
            With(option, "_button", sizeButton, "_buttonText", LabelOf(sizeButton), "_toggleList", sizeToggles);
            var fontToggle = Node("Accessibility Font", menu.transform);
            var changeFont = Add<ChangeFontOption>(fontToggle);
            With(changeFont, "toggle", Toggle(fontToggle.transform, "Accessibility Font", changeFont, "ToggleAccessibilityFont"));
            foreach (var type in new[] { SoundManager.SoundType.Music, SoundManager.SoundType.StorySFX, SoundManager.SoundType.InterfaceSFX })
            {
                // Created without a listener because the listener's target, the SoundToggle, must
                // first be added to the toggle's own object.
                var toggle = Toggle(menu.transform, type + " Sound", null, null);
                var sound = Add<SoundToggle>(toggle.gameObject, "_soundType", type);
                toggle.onValueChanged.AddPersistentListener(sound, "ToggleSound");
            }
            var reset = Node("Reset", menu.transform);
            Add<ResetStory>(reset);
            Button(reset.transform, "Reset Story");
            Button(menu.transform, "Close", helper, "CloseOptions");
            Button(menu.transform, "Home", helper, "CloseOptionsGoHome");
            // Font assets are created by name only. _fontSizeDefault is Medium, matching the size
            // button's initial label.
            Add<PauseManager>(go, "pauseMenu", menu, "_defaultFont", new TMP_FontAsset("Default Font"), "_menuFont", new TMP_FontAsset("Menu Font"),
                "_accessibilityFont", new TMP_FontAsset("Accessibility Font"), "_fontSizeDefault", FontSizeOption.FontSize.Medium);
            return go;
        });

        Engine.RegisterPrefab("Prefabs/ChapterButton", () =>
        {
            var go = Node("ChapterButton", null, 600, 120);
            Add<Button>(go);
            Text(go.transform, "Label", "Chapter");
            // The ChapterButton component is added inline as the target of the button's
            // OpenChapter listener.
            go.GetComponent<Button>().onClick.AddPersistentListener(Add<ChapterButton>(go), "OpenChapter");
            return go;
        });
    }

    static GameObject BackButton(Transform parent)
    {
        // The BackButton component sits on the Back node, and the clickable Button is created as
        // its child.
        var back = Node("Back", parent);
        Add<BackButton>(back);
        Button(back.transform, "Back");
        return back;
    }

    static void Splash()
    {
        var go = Node("Splash", null, 1080, 1920);
        Add<Image>(go);
        // Takes every sprite under Logos with a display time of 1 and names Scene_Title as the
        // next scene.
        Add<SplashScreen>(go, "m_logos", Sprites("Logos"), "m_logoDisplayTime", 1f, "m_nextScene", "Scene_Title");
    }

    static void Title()
    {
        var root = Node("Menu", null, 1080, 1920);
        Add<GlossaryTest>(root);
        var options = Add<OptionsButtonHelper>(root);
        var glossary = Add<GlossaryButtonHelper>(root);
        var click = Clip("Sounds/Click");
        Text(root.transform, "Title", "The Forest Gate");

        var logos = Node("Logos", root.transform, 600, 300);
        Add<DiagonalLayout>(logos, "m_spacing", new Vector2(100, 50));
        foreach (var logo in Sprites("Logos")) Image(logos.transform, logo.name, logo);

        var story = Add<Button>(Node("Story", root.transform, 600, 120));
        // The single Story button carries three texts, Begin, Continue and Restart, which
        // ContinueStoryButton receives as fields; its OpenChapter is the click listener.
        var storyButton = Add<ContinueStoryButton>(story.gameObject, "_beginText", Text(story.transform, "Begin", "Begin"),
            "_continueText", Text(story.transform, "Continue", "Continue"), "_restartText", Text(story.transform, "Restart", "Restart"));
        story.onClick.AddPersistentListener(storyButton, "OpenChapter");

        var chapters = Button(root.transform, "Chapters");
        Add<ChaptersButton>(chapters.gameObject);
        // Chapters, Gallery and Characters get no click listener here. Instead, each
        // ChangeSceneButton component is given the scene to change to.
        Add<ChangeSceneButton>(chapters.gameObject, "m_NextScene", "Scene_ChapterSelect");
        Add<ChangeSceneButton>(Button(root.transform, "Gallery").gameObject, "m_NextScene", "Scene_Gallery");
        Add<ChangeSceneButton>(Button(root.transform, "Characters").gameObject, "m_NextScene", "Scene_Characters");
        Button(root.transform, "Options", options, "OpenOptions");
        Button(root.transform, "Glossary", glossary, "OpenGlossary");
        Button(root.transform, "Rate", Add<StoreLinker>(Node("Store Linker", root.transform)), "OpenStoreLink");
        Button(root.transform, "Website", With(Add<OpenURL>(Node("Website Link", root.transform)), "URL", "https://example.org"), "OpenLink");
        // Runs after all the menu buttons exist, so each Button under the root, including Story,
        // gets a ButtonSound with the click clip and a PlaySound listener. A button added after
        // this loop gets none.
        foreach (var button in root.GetComponentsInChildren<Button>())
            button.onClick.AddPersistentListener(Add<ButtonSound>(button.gameObject, "_soundClip", click), "PlaySound");
        Add<VersionDisplay>(Node("Version", root.transform, 300));
    }

    static void ChapterSelectScene()
    {
        var root = Node("Chapter Select", null, 1080, 1920);
        Text(root.transform, "Title", "Chapters");
        var scroll = Add<ScrollRect>(Node("Scroll View", root.transform, 1080, 1400));
        var buttons = Node("Buttons", scroll.transform, 1080, 0);
        Add<VerticalLayoutGroup>(buttons);

        var debug = Node("Debug", root.transform);
        // Debug holds the unlock controls under DisableWhenNotInEditor. The Unlock button is also
        // inactive and serves as the template given to Debug_AddUnlockButtons.
        Add<DisableWhenNotInEditor>(debug);
        var template = Button(debug.transform, "Unlock");
        Add<DisableWhenNotInEditor>(template.gameObject);
        template.gameObject.SetActive(false);
        // ChapterSelect reads the Story asset, places chapter buttons under Buttons inside the
        // scroll view and takes its button template from the ChapterButton prefab.
        var select = Add<ChapterSelect>(root, "m_inkJSONAsset", Resources.Load<TextAsset>("Story"), "m_buttonArea", buttons.transform,
            "m_buttonPrefab", Resources.Load<GameObject>("Prefabs/ChapterButton").GetComponent<ChapterButton>());
        // With sets this field afterwards because Debug_AddUnlockButtons is created after
        // ChapterSelect. Debug_UnlockAllChapters instead takes the finished select among its own
        // fields.
        With(select, "_debug_AddUnlockButtons", Add<Debug_AddUnlockButtons>(root, "_buttomTemplate", template));
        var unlockAll = Add<Debug_UnlockAllChapters>(debug, "_chapterSelect", select, "_storyTextAsset", Resources.Load<TextAsset>("Story"));
        Button(debug.transform, "Unlock All Chapters", unlockAll, "DebugUnlock");
        Button(debug.transform, "Unlock Gallery", select, "DebugUnlockAllGalleryImages");
        BackButton(root.transform);
    }

    static void GalleryScene<T>(string folder, string unlocks) where T : Gallery
    {
        var root = Node("Gallery", null, 1080, 1920);
        // The swipe area is anchored at (540, 960), the centre of the 1080 by 1920 root, and
        // Player's swipe and tap commands press at its position.
        var swipe = Add<Swipe>(Node("Swipe Area", root.transform, 1080, 1200));
        ((RectTransform)swipe.transform).anchoredPosition = new Vector2(540, 960);
        var portrait = Image(swipe.transform, "Portrait", null, 800, 800);
        var name = Text(root.transform, "Name");
        var description = Text(root.transform, "Description");
        var readFurther = Text(root.transform, "Read Further", "Read further to unlock more.", 900, false);

        var full = Node("Full Image", root.transform, 1080, 1920);
        // The Shown Image node starts inactive and holds the top and bottom halves, the close
        // button and the gallery image. The top half's Image is also disabled once FullImage is
        // set up.
        var shown = Node("Shown Image", full.transform, 1080, 1920, false);
        var closeButton = Button(shown.transform, "Close Image");
        var fullImage = Add<FullImage>(full, "fullScreenImage", Image(shown.transform, "Top", null, 1080, 960),
            "fullScreenBottomImage", Image(shown.transform, "Bottom", null, 1080, 960), "galleryOpenButton", swipe,
            "galleryCloseButton", closeButton, "galleryImage", Add<Image>(shown),
            "m_fullImageFadeInSeconds", 0.5f, "m_fullImageFadeOutSeconds", 0.5f);
        fullImage.fullScreenImage.enabled = false;
        closeButton.onClick.AddPersistentListener(fullImage, "Close");

        // The gallery gets its folder, unlock name, name, description and portrait fields, the
        // Read Further text, and all sprites under UI/Read Further.
        var gallery = Add<T>(root, "m_resourceFolder", folder, "m_userPreferenceField", unlocks, "m_name", name, "m_description", description,
            "m_portrait", portrait, "m_readFurtherText", readFurther, "m_readFurtherImage", Sprites("UI/Read Further"));
        // Character galleries get a silhouette material and no full image. Other galleries get the
        // FullImage, and only they open it when the swipe area is clicked.
        if (gallery is CharacterGallery) With(gallery, "silhouetteMaterial", new Material("Silhouette"));
        else With(gallery, "m_fullScreenImage", fullImage);
        swipe.m_onSwipeLeft.AddPersistentListener(gallery, "Next");
        swipe.m_onSwipeRight.AddPersistentListener(gallery, "Previous");
        if (!(gallery is CharacterGallery)) swipe.m_onSwipeClick.AddPersistentListener(fullImage, "Open");
        Button(root.transform, "Previous", gallery, "Previous");
        Button(root.transform, "Next", gallery, "Next");
        BackButton(root.transform);
    }

    static void Story()
    {
        var root = Node("Story Screen", null, 1080, 1920);
        Add<Canvas>(root);
        Add<Portraits>(root);
        // StoryScreen is added empty here because the holders built below reference it. Its own
        // fields are filled by the With call at the end, once those holders and prefabs exist.
        var screen = Add<StoryScreen>(root);
        var options = Add<OptionsButtonHelper>(root);
        var glossary = Add<GlossaryButtonHelper>(root);

        // HUD
        var hud = Node("HUD", root.transform, 1080, 200);
        Add<Canvas>(hud);
        Text(hud.transform, "Health Label", "Health", 200);
        var health = Text(hud.transform, "Health", "", 100);
        Text(hud.transform, "Of", "of", 100);
        var maxHealth = Text(hud.transform, "Max Health", "", 100);
        Text(hud.transform, "Mana Label", "Mana", 200);
        var mana = Text(hud.transform, "Mana", "", 100);
        var segments = Node("Health Segments", hud.transform);
        var combat = Add<Animator>(Node("Combat", hud.transform));
        // The segment template is an inactive 40 by 40 image under Health Segments, and that node
        // is also given as the area the segments go into.
        var hudComponent = Add<StoryHUD>(hud, "_maxHealthText", maxHealth, "_healthText", health, "_manaText", mana,
            "_healthLossSoundClip", Clip("Sounds/Hit"), "_healthSegmentImageTemplate", Image(segments.transform, "Segment", Sprite("UI/Health Segment"), 40, 40, false),
            "_healthSegmentArea", segments.transform, "_healthFillImage", Add<Image>(Node("Health Fill", hud.transform)),
            "_manaFillImage", Add<Image>(Node("Mana Fill", hud.transform)), "_playerImage", Add<Image>(Node("Player", hud.transform)),
            "_combatPanelAnimator", combat, "_healthManaChangeSeconds", 0.5f);
        Button(hud.transform, "Options", options, "OpenOptions");
        Button(hud.transform, "Glossary", glossary, "OpenGlossary");

        // Story area: backgrounds and paragraphs
        var storyArea = Node("Story Area", root.transform, 1080, 1200);
        var background = Node("Background", storyArea.transform);
        // Builds the name and value pairs for BackgroundManager: twelve slots, with a name at each
        // even index and its Image after it. For i = 2, leftImage is an edge image, 100 wide with
        // the Forest_Edge sprite, stored at indices 4 and 5. Both center names get 880-wide
        // Forest_Center images.
        var images = new object[12];
        string[] names = { "centerImage", "centerImageFadeIn", "leftImage", "leftImageFadeIn", "rightImage", "rightImageFadeIn" };
        for (int i = 0; i < 6; i++)
        {
            var side = names[i].StartsWith("center") ? "Center" : "Edge";
            images[2 * i] = names[i];
            images[2 * i + 1] = Image(background.transform, names[i], Sprite("StoryBGs/Forest_" + side), side == "Center" ? 880 : 100, 1920);
        }
        // The array is passed as the params array itself, so Add reads the six pairs directly.
        var backgroundManager = Add<BackgroundManager>(background, images);
        var paragraphs = Node("Paragraphs", storyArea.transform, 1080, 0);
        // The paragraph holder is linked to both StoryScreen and BackgroundManager. ScrollInput on
        // the surrounding story area takes the holder as its content, along with the root canvas.
        var holder = Add<ScrollableParagraphHolder>(paragraphs, "_storyScreen", screen, "_backgroundManager", backgroundManager, "mergeSpeedCurve", Curve(1, 0, 1));
        Add<ScrollInput>(storyArea, "_content", holder, "canvas", root.GetComponent<Canvas>());

        // Choices, under a vertical layout group
        var choicesParent = Node("Choices", root.transform, 1080, 0);
        Add<VerticalLayoutGroup>(choicesParent);
        // Choice Area sits inside the Choices layout with its own LayoutElement, CanvasGroup and
        // layout. Choices get a 300 minimum height and fade in over 0.3 seconds; unchosen ones
        // fade out over 0.3 seconds, while the chosen one takes 0.6.
        var choiceArea = Node("Choice Area", choicesParent.transform, 1080, 0);
        Add<LayoutElement>(choiceArea);
        Add<CanvasGroup>(choiceArea);
        Add<VerticalLayoutGroup>(choiceArea);
        var choices = Add<ChoicesParagraphHolder>(choiceArea, "_storyScreen", screen, "_choicePrefab", ChoicePrefab(), "minHeight", 300f,
            "choicesExpandSeconds", 0.5f, "_choicesFadeInCurve", Curve(0.3f, 0, 1), "_unchosenFadeOutCurve", Curve(0.3f, 1, 0), "_chosenFadeOutCurve", Curve(0.6f, 1, 0));

        // The Story prefabs are registered here as the arguments are evaluated, each builder
        // returning the component StoryScreen expects.
        With(screen, "m_inkJSONAsset", Resources.Load<TextAsset>("Story"), "m_canvasGroup", Add<CanvasGroup>(root), "m_storyArea", storyArea.transform,
            "m_choiceButtonsArea", choices, "_paragraphHolder", holder, "m_storyHUD", hudComponent, "hudPanelRect", hud.transform,
            "m_paragraphBasePrefab", ParagraphPrefab(), "m_miniImagePrefab", MiniImagePrefab(), "m_fullImageButtonPrefab", FullImageButtonPrefab(),
            "m_audioControlPanelPrefab", AudioControlPrefab(), "m_fullImagePrefab", FullImagePrefab(), "m_fullScreenImageButtonSprite", Sprite("UI/Button"),
            "m_fullScreenImageButtonHeight", 200f, "m_continueText", "Continue", "m_nextChapterText", "Next Chapter");

        Add<RatingPopup>(Node("Rating Popup", root.transform), "RatingPrompt_EndOfChapterNum", 1, "RatingPrompt_FirstPromptAfterMinutes", 0,
            "RatingPrompt_SuccessivePromptyAfterMinutes", 10);

        var debug = Node("Debug", root.transform);
        Add<DisableWhenNotInEditor>(debug);
        // The Auto toggle gets no listener. Debug_AutoChoose sits on its object with a reference
        // to StoryScreen.
        var auto = Toggle(debug.transform, "Auto", null, null);
        Add<Debug_AutoChoose>(auto.gameObject, "_storyScreen", screen);
        Button(debug.transform, "Undo", Add<Debug_Undo>(debug), "UndoButtonClicked");
        Button(debug.transform, "Skip Chapter", screen, "SkipChapter");
        Add<FrameStepper>(debug);
        Add<DetectNotch>(debug);
    }

    static ChoicePanel ChoicePrefab()
    {
        return Engine.RegisterPrefab("Prefabs/ChoicePanel", () =>
        {
            var go = Node("ChoicePanel", null, 980, 120);
            var button = Add<Button>(Node("Button", go.transform, 980, 120));
            Add<ChoicePanel>(go, "_choiceText", Text(button.transform, "Label", "", 940), "_choiceButton", button);
            return go;
        }).GetComponent<ChoicePanel>();
    }

    static ParagraphPanel ParagraphPrefab()
    {
        return Engine.RegisterPrefab("Prefabs/ParagraphPanel", () =>
        {
            var go = Node("ParagraphPanel", null, 980, 0);
            var layout = Add<VerticalLayoutGroup>(go);
            // Gives 20 units of padding above and below each paragraph; the text inside is 900
            // wide at font size 60.
            layout.padding = new RectOffset { top = 20, bottom = 20 };
            Add<ContentSizeFitter>(go);
            var main = Node("Main", go.transform, 980, 0);
            Add<VerticalLayoutGroup>(main);
            var indent = Node("Indent", main.transform, 980, 0);
            Add<VerticalLayoutGroup>(indent);
            // Portraits flank the text inside Indent and are built inline each time rather than
            // registered as prefabs.
            var left = PortraitPrefab("Left Portrait", indent.transform);
            var text = Text(indent.transform, "Text", "", 900);
            text.fontSize = 60;
            Add<LayoutElement>(text.gameObject);
            var right = PortraitPrefab("Right Portrait", indent.transform);
            Add<ParagraphPanel>(go, "_image", Add<Image>(go), "_paragraphText", text, "_leftPortraitPanel", left, "_rightPortraitPanel", right,
                "_indentRectTransform", indent.transform, "_layoutGroup", layout, "_rectTransform", go.transform, "_childLayoutGroup", main.GetComponent<VerticalLayoutGroup>(),
                "_canvas", Add<Canvas>(go), "_canvasGroup", Add<CanvasGroup>(go), "_mainArea", main.transform, "_dialogueLeftMargin", 20f, "_dialogueRightMargin", 20f);
            // TextLinkClick on the text object is given a string event whose listener is
            // HandleLink on the panel root. Player's link command calls the pointer click handlers
            // on that same text object.
            var links = new UnityCustomStringEvent();
            links.AddPersistentListener(Add<HandleTextLink>(go), "HandleLink");
            Add<TextLinkClick>(text.gameObject, "_onLinkClicked", links);
            return go;
        }).GetComponent<ParagraphPanel>();
    }

    static PortraitPanel PortraitPrefab(string name, Transform parent)
    {
        // Starts inactive with a 200 minimum height. ignoreLayout takes it out of the parent
        // layout group's arrangement.
        var go = Node(name, parent, 200, 200, false);
        var element = Add<LayoutElement>(go);
        element.minHeight = 200;
        element.ignoreLayout = true;
        return Add<PortraitPanel>(go, "_layoutElement", element, "_nameText", Text(go.transform, "Name", "", 200),
            "_portraitImage", Image(go.transform, "Portrait", null, 200, 200), "_canvasGroup", Add<CanvasGroup>(go));
    }

    static MiniImagePanel MiniImagePrefab()
    {
        return Engine.RegisterPrefab("Prefabs/MiniImagePanel", () =>
        {
            var go = Node("MiniImagePanel", null, 980, 300);
            Add<MiniImagePanel>(go, "_miniImage", Image(go.transform, "Mini Image", null, 300, 300), "_canvasGroup", Add<CanvasGroup>(go));
            return go;
        }).GetComponent<MiniImagePanel>();
    }

    static FullScreenImageButton FullImageButtonPrefab()
    {
        return Engine.RegisterPrefab("Prefabs/FullScreenImageButton", () =>
        {
            var go = Node("FullScreenImageButton", null, 980, 200);
            var image = Image(go.transform, "Button Image", null, 980, 200);
            Add<Canvas>(image.gameObject);
            Add<FullScreenImageButton>(go, "_fullScreenImageButton", Add<Button>(go), "_fullScreenImageButtonImage", image,
                "_fullScreenImageButtonText", Text(go.transform, "Label", "View Image"), "_fullScreenImageButtonInstructionText", Text(go.transform, "Instruction", "Tap to open"));
            return go;
        }).GetComponent<FullScreenImageButton>();
    }

    static AudioControlPanel AudioControlPrefab()
    {
        return Engine.RegisterPrefab("Prefabs/AudioControlPanel", () =>
        {
            var go = Node("AudioControlPanel", null, 980, 150);
            var toggle = Toggle(go.transform, "Play/Pause", null, null);
            Add<ToggleSprite>(toggle.gameObject, "_onSprite", Image(toggle.transform, "Pause Icon", null, 50, 50), "_offSprite", Image(toggle.transform, "Play Icon", null, 50, 50));
            // The progress fill starts 0 wide beside a 300-wide border. The toggle's value goes to
            // SetPlayOrPausedState, and Replay has its own button.
            var panel = Add<AudioControlPanel>(go, "_progressBarBorder", Image(go.transform, "Progress Border", null, 300, 20),
                "_progressBarFill", Image(go.transform, "Progress Fill", null, 0, 20), "_currentTimeDisplay", TimeDisplay(go.transform, "Current Time"),
                "_totalTimeDisplay", TimeDisplay(go.transform, "Total Time"));
            toggle.onValueChanged.AddPersistentListener(panel, "SetPlayOrPausedState");
            Button(go.transform, "Replay", panel, "Replay");
            return go;
        }).GetComponent<AudioControlPanel>();
    }

    static TimeTextDisplay TimeDisplay(Transform parent, string name)
    {
        var go = Node(name, parent);
        // Minutes and seconds are separate 60-wide texts, starting at 0 and 00.
        return Add<TimeTextDisplay>(go, "_minutesText", Text(go.transform, "Minutes", "0", 60), "_secondsText", Text(go.transform, "Seconds", "00", 60));
    }

    static FullImage FullImagePrefab()
    {
        return Engine.RegisterPrefab("Prefabs/FullImage", () =>
        {
            var go = Node("FullImage", null, 1080, 1920);
            // The header starts inactive, and the close button's Label text is passed separately
            // as buttonText. As in the gallery, the top half's Image is disabled once FullImage is
            // set up.
            var header = Node("Header", go.transform, 1080, 200, false);
            var button = Button(go.transform, "Close Image");
            var fullImage = Add<FullImage>(go, "fullScreenImage", Image(go.transform, "Top", null, 1080, 960), "fullScreenBottomImage", Image(go.transform, "Bottom", null, 1080, 960),
                "button", button, "buttonText", LabelOf(button), "headerCanvasGroup", Add<CanvasGroup>(header),
                "headerText", Text(header.transform, "Chapter"), "m_fullImageFadeInSeconds", 0.5f, "m_fullImageFadeOutSeconds", 0.5f);
            fullImage.fullScreenImage.enabled = false;
            return go;
        }).GetComponent<FullImage>();
    }
}
