/*
 * Runs an Ink story on a Unity screen: it builds the story from a JSON text asset, steps it with
 * Continue, turns each line's tags into images, sounds, portraits, chapter markers and delays, and
 * adds the resulting paragraphs and choice buttons to holder panels. Progress lives in
 * PlayerPrefs: "Choices" gains one digit per step, "DisplayChapter" names the chapter to show, and
 * a saved state JSON can be reloaded. Awake starts LoadStory, which replays the recorded digits,
 * restores a saved state, or starts fresh through StartStory. Later steps run from a button click
 * through OnClickChoiceButton to ContinueStory, which records the digit, runs UpdateStory and
 * rebuilds the buttons in the UpdateChoices coroutine. Lines are shown only while the chapter
 * being stepped equals the requested chapter, so earlier chapters run without display.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Ink.Runtime;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using UnityEngine.UI;
using System.Globalization;

/**
 * This class copies the behaviour of standard ink.
 * It loads Ink stories and displays them in a UI text element.
 * Because ink stories can involve delays, looping, etc.
 * It is derived from MonoBehaviour, so we can have a Start() and
 * Update() method that is called automatically.
 */
public class StoryScreen : MonoBehaviour
{
    //Ink
    [SerializeField] private TextAsset m_inkJSONAsset;
    /// <summary>
    /// The setter goes through SetStory, so every ExtendedStory assigned here gets its functions
    /// and variable observers bound to this screen.
    /// </summary>
    internal ExtendedStory Story { get { return m_story; } set {SetStory(value);} }
    
    /// <summary>
    /// Assigns first and binds second, because the binding calls are made on the stored m_story
    /// field.
    /// </summary>
    private void SetStory(ExtendedStory value)
    {
        m_story = value;
        m_story.BindFunctions(this);
        m_story.BindVariablesObservers(this);
    }

    //Story Area Pieces
    [SerializeField] internal CanvasGroup m_canvasGroup = default;
    [SerializeField] internal RectTransform m_storyArea = default;
    [SerializeField] internal ChoicesParagraphHolder m_choiceButtonsArea = default;
    [SerializeField] internal ScrollableParagraphHolder _paragraphHolder = default;
    [SerializeField] internal StoryHUD m_storyHUD = default;

    [Header("Paragraph Prefab Parts")]
    [SerializeField] internal ParagraphPanel m_paragraphBasePrefab = default;
    [SerializeField] internal MiniImagePanel m_miniImagePrefab = default;
    [SerializeField] internal FullScreenImageButton m_fullImageButtonPrefab = default;
    [SerializeField] internal AudioControlPanel m_audioControlPanelPrefab = default;
    [Space(10)]
    [SerializeField] private FullImage m_fullImagePrefab = default;
    [SerializeField] internal FullImage m_currentFullImage = default;
    [SerializeField] private Sprite m_fullScreenImageButtonSprite = default;
    [SerializeField] private float m_fullScreenImageButtonHeight = default;

    [SerializeField] private string m_continueText = default;
    [SerializeField] private string m_nextChapterText = default;

    [SerializeField] private float m_fadeInTime = 1.25f;
    [SerializeField] private float _minClipSecondsForAudioControl = 3f;

    private Portraits m_portraits;
    private ExtendedStory m_story;
    private string m_curChapter = string.Empty;
    /// <summary>
    /// Chapter the player asked to see, read from the DisplayChapter pref. Lines are displayed only
    /// while m_curChapter equals it. Both start empty, so with no request the two match until the
    /// first chapter tag, and that tag then moves both forward together.
    /// </summary>
    private string m_requestChapter = string.Empty;
    private string m_nextRequestChapter = string.Empty;
    private float m_scrollTimer = 0f;
    private float m_scrollInit = 0f;
    /// <summary>
    /// Set by an end_chapter tag and reset at the start of each UpdateStory; CreateChoices reads it
    /// to show the next-chapter button instead of the usual buttons.
    /// </summary>
    private bool m_chapterEnd = false;
    /// <summary>
    /// True while LoadStory rebuilds the screen. While it is set, sounds are not played, full
    /// images do not pop up, delay tags are ignored, and the end-of-chapter button reloads the next
    /// chapter instead of continuing.
    /// </summary>
    internal bool m_loading = true;

    /// <summary>
    /// Canvas group of the newest paragraph; ContinueStory forces its alpha to 1 before adding
    /// more, so the latest paragraph is fully visible once the story moves on.
    /// </summary>
    private CanvasGroup m_newestCanvas = null;

    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened screen.
    /// </summary>
    public static StoryScreen Instance;

    //Font Sizes
    [Header("Font Sizes")]
    [SerializeField] internal float _chapterTitleFontSizeFraction = 1.207f;
    [SerializeField] internal float _dialogueFontSizeFraction = 0.926f;
    [SerializeField] internal float _glossaryFontSizeFraction = 1f;

    [Space(5)]
    [SerializeField] internal Color _textColor = Color.black;

    [SerializeField] int _debugLineHistoryCount = 0;
    /// <summary>
    /// Counted only while ReplayChoices runs; it is reset to 0 there and raised once per replayed
    /// step.
    /// </summary>
    private int _currentChoiceCount = 0;
    internal bool triggerReviewRequest = false;

    internal int CurrentChoiceCount => GetCurrentChoiceCount();

    private int GetCurrentChoiceCount()
    {
        return _currentChoiceCount;
    }

    /// <summary>
    /// Set by a delay tag and counted down in UpdateChoices before the buttons fade in.
    /// </summary>
    [SerializeField] float _currentDelaySeconds = 0f;
    [SerializeField] float _clearChoicesSeconds = 0f;

    /// <summary>
    /// Set true at the start of UpdateChoices; while it is true OnClickChoiceButton ignores clicks.
    /// </summary>
    [SerializeField] internal bool _choicesUpdating = false;
    /// <summary>
    /// Height of the choice area, measured in UpdateChoices after the buttons are fitted.
    /// </summary>
    internal float _choicesHeight = 1;

    /// <summary>
    /// Counter added to each paragraph's object name; it is raised before use, so the first
    /// paragraph gets the suffix "_1".
    /// </summary>
    private int textNum;

    /// <summary>
    /// The HUD link and the holder's Awake come before LoadStory starts, because LoadStory clears
    /// the holder's paragraph list at once.
    /// </summary>
    void Awake()
    {
        Instance = this;
        m_storyHUD._storyScreen = this;
        _paragraphHolder.Awake();
        SoundManager.Instance.StopMusic();

        StartCoroutine(LoadStory(false));
    }

    /// <summary>
    /// Reapplies the fonts each time the object is enabled; SkipChapter turns the object off and
    /// on, which runs this again.
    /// </summary>
    void OnEnable()
    {
        hudPanelRect.GetComponent<Canvas>().sortingOrder = hudPanelRect.GetComponent<Canvas>().sortingOrder;
        _paragraphHolder.SetFont();
        m_choiceButtonsArea.SetFont();
    }

    /// <summary>
    /// Starts over from the beginning: the display and the paragraph cache are wiped, the finished
    /// flag and the Choices record are deleted, and the new story's state is saved before the first
    /// step.
    /// </summary>
    internal void StartStory()
    {
        ClearStory();
        ResetStory.Reset();
        PlayerPrefs.DeleteKey(ExtendedStory._storyFinishedPlayerPrefString);
        PlayerPrefs.DeleteKey("Choices");
        m_curChapter = string.Empty;
        m_chapterEnd = false;

        Story = new ExtendedStory(m_inkJSONAsset.text);
        
        Story.SaveCurrentState();

        // ContinueStory records a digit 1 for this first step. When the passed text is empty,
        // UpdateStory pulls the first line with Continue.
        ContinueStory(Story.currentText);
    }

    /// <summary>
    /// Chooses one of three ways in. When the key to load names the continue save, the ContinueMode
    /// pref is 1 or more, and both the Choices record and the saved JSON are non-empty, the story
    /// is rebuilt by replay. Otherwise, saved JSON alone is restored directly. With no saved JSON,
    /// the story starts fresh.
    /// </summary>
    private IEnumerator LoadStory(bool isChapterProgression)
    {
        PlayerPrefs.SetString("InkScriptVersion", m_inkJSONAsset.name);

        m_newestCanvas = null;
        m_loading = true;

        // A BeginMode pref of 1 or more clears m_loading at once, so sounds, images and delays on
        // the first line act as they do in play. The pref is then deleted, so it applies to one
        // load only.
        if (PlayerPrefs.GetInt("BeginMode") >= 1)
        {
            m_loading = false;
            PlayerPrefs.DeleteKey("BeginMode");
        }

        m_curChapter = string.Empty;
        m_chapterEnd = false;
        m_requestChapter = PlayerPrefs.GetString("DisplayChapter").Trim();

        _paragraphHolder.paragraphList.Clear();

        //Dialogue Portrairs
        m_portraits = GetComponent<Portraits>();
        // Loads the dialogue portraits from the DialoguePortraits resource folder before any line
        // is shown, because AddStoryText asks m_portraits for a speaker's portrait.
        m_portraits.Load("DialoguePortraits/");

        string playerPrefKeyToLoad = PlayerPrefs.GetString(ExtendedStory._progressPlayerPrefKeyToLoad);
        // True only when the key to load names the continue save; any other key is treated as a
        // chapter save.
        bool continueMode = playerPrefKeyToLoad == ExtendedStory._continueSavePlayerPrefString;
        string progressJSON = PlayerPrefs.GetString(playerPrefKeyToLoad);
        string choicesRecord = PlayerPrefs.GetString("Choices");
        if (continueMode && PlayerPrefs.GetInt("ContinueMode") >= 1 && !string.IsNullOrEmpty(choicesRecord) && !string.IsNullOrEmpty(progressJSON))
        {
            ReplayChoices(choicesRecord);
        }
        else if (!string.IsNullOrEmpty(progressJSON))
        {
            Story = new ExtendedStory(m_inkJSONAsset.text);
            Story.LoadProgress(progressJSON);
            Debug.Log("Load Cached 10");
            if (continueMode)
            {
                _paragraphHolder.LoadCachedParagraphs();
            }

            // The cache already shows the continue save's newest line; a chapter save's first line is shown here.
            var lastText = !continueMode ? UpdateStory() : Story.canContinue ? Story.Continue() : Story.currentText;
            // Passing isLoading as true makes the buttons appear at full alpha straight away,
            // without the UpdateChoices fade.
            CreateChoices(false, true);
        }
        else
        {
            StartStory();
        }

        // m_loading stays true through one frame, covering everything built synchronously above,
        // and is cleared only after that frame.
        yield return null;
        m_loading = false;

        yield return new WaitForSeconds(0.001f);

        // Turning the layout group off and on marks it for a layout rebuild in Unity's UI, so the
        // restored buttons are laid out again before FitParagraphs measures them.
        VerticalLayoutGroup vlGroup = m_choiceButtonsArea.GetComponent<VerticalLayoutGroup>();
        vlGroup.enabled = false;
        vlGroup.enabled = true;

        m_choiceButtonsArea.FitParagraphs();
    }

    /// <summary>
    /// Rebuilds the story from its start by taking the recorded choices, one story step per digit.
    /// </summary>
    private void ReplayChoices(string choicesRecord)
    {
        // The Choices pref is not reset here, so later steps append their digits after the
        // replayed ones.
        ClearStory();
        Story = new ExtendedStory(m_inkJSONAsset.text);
        _currentChoiceCount = 0;

        for (int step = 0; step < choicesRecord.Length; step++)
        {
            if (Story.currentChoices.Count > 0)
            {
                // Character arithmetic turns a digit into an index: '3' - '1' = 2, the third
                // choice. A digit is used only when choices are pending, so a step taken with the
                // continue button, recorded as '1', just continues.
                Story.ChooseChoiceIndex(choicesRecord[step] - '1');
            }
            // The continue save stands before the newest line, as a clicked step takes it.
            if (step == choicesRecord.Length - 1)
            {
                Story.SaveCurrentState();
            }
            UpdateStory();
            _currentChoiceCount++;
        }

        // Deleting ContinueMode means the next load does not replay again unless the pref is set
        // once more.
        PlayerPrefs.DeleteKey("ContinueMode");
        CreateChoices(false, true);
    }

    /// <summary>
    /// Eases the screen's alpha with SmoothStep over targetTime seconds of frame time. For 0 to 1
    /// over 1.25 s, the alpha is 0.5 at 0.625 s. The final assignment lands exactly on endAlpha,
    /// and a targetTime of 0 jumps there at once.
    /// </summary>
    private IEnumerator FadeIn(float startAlpha, float endAlpha, float targetTime)
    {
        float currentTime = 0;
        float timeFraction = 0;

        m_canvasGroup.alpha = startAlpha;

        while (currentTime < targetTime)
        {
            timeFraction = currentTime / targetTime;
            m_canvasGroup.alpha = Mathf.SmoothStep(startAlpha, endAlpha, timeFraction);

            yield return null;
            currentTime += Time.deltaTime;
        }

        m_canvasGroup.alpha = endAlpha;
    }

    /// <summary>
    /// Entry for steps with no choice: index 0 is used, so the digit 1 is recorded.
    /// </summary>
    internal void ContinueStory(string storyText = "")
    {
        ContinueStory(0, storyText);
    }

    /// <summary>
    /// Order of a step: the previous paragraph is made fully visible, the digit is recorded, the
    /// story is advanced and shown, and then the buttons are rebuilt by coroutine.
    /// </summary>
    private void ContinueStory(int choiceIndex, string storyText = "")
    {
        if (m_newestCanvas)
        {
            m_newestCanvas.alpha = 1;
        }

        RecordStep(choiceIndex);

        UpdateStory(storyText);

        StartCoroutine(UpdateChoices(false, choiceIndex));

        Canvas.ForceUpdateCanvases();
    }

    /// <summary>
    /// One digit per story step, the 1-based choice taken, as the random values and replays read it.
    /// </summary>
    private void RecordStep(int choiceIndex)
    {
        // The parentheses add before concatenating: a record of "12" with choiceIndex 2 becomes
        // "123".
        PlayerPrefs.SetString("Choices", PlayerPrefs.GetString("Choices") + (choiceIndex + 1));
    }

    /// <summary>
    /// Preferred height of the newest paragraph's text, set in AddStoryText.
    /// </summary>
    internal float _paragraphHeight;

    /// <summary>
    /// Shows one story line. Passed text is used as given and the story is not advanced, while tags
    /// are always read from Story.currentTags. With no text and nothing to continue, nothing is
    /// shown and an empty string is returned. Otherwise the shown text is returned, trimmed when
    /// pulled from Continue.
    /// </summary>
    private string UpdateStory(string newText = "")
    {
        triggerReviewRequest = false;
        m_scrollInit = 0;

        m_chapterEnd = false;
        bool isChapterName = false;
        string fullImageName = null;

        if (!string.IsNullOrEmpty(newText) || Story.canContinue)
        {
            //If no new text is passed in, pass in
            //next block of regular text from ink
            if (string.IsNullOrEmpty(newText))
            {
                newText = Story.Continue().Trim();
            }

            //Ink Tags
            Sprite miniImageSprite = null;
            AudioClip soundClip = null;
            bool displayingSoundClipWithControl = false;

            if (Story.currentTags.Count > 0)
            {
                foreach (string tag in Story.currentTags.ToArray())
                {
                    // Parse the tag
                    string[] splitTag = tag.Split(':');
                    string specialValue = null;
                    if (splitTag.Length == 2)
                    {
                        specialValue = splitTag[1].Trim();
                    }

                    // Handle each tag type
                    switch (splitTag[0].Trim().ToLower())
                    {
                        //Special tags when used in ink are parsed here.
                        //Clears Previous Text.
                        case "clear":
                            ClearStory();
                            break;
                        //Ends Chapter.
                        case "end_chapter":
                            m_chapterEnd = true;
                            triggerReviewRequest = true;
                            break;
                        //Chapter Name Assignment
                        case "chapter":
                            // The chapter line's own text becomes the chapter name. With request
                            // "Ch1", current "Ch1" and a new line "Ch2", the request moves to
                            // "Ch2", so display carries into the next chapter. With request "Ch2"
                            // and current "Ch1", only the current chapter moves; it then matches,
                            // and the old text is cleared.
                            Story.SaveChapterState(newText);
                            isChapterName = true;
                            if (m_curChapter == m_requestChapter)
                            {
                                m_nextRequestChapter = newText;
                                m_requestChapter = newText;
                            }
                            m_curChapter = newText;
                            if (m_curChapter == m_requestChapter)
                            {
                                ClearStory();
                            }
                            break;
                        //Display Portrait
                        case "mini_image":
                            // Images, sounds and delays act only inside the requested chapter, so
                            // chapters passed through while loading stay silent and invisible.
                            if (m_curChapter == m_requestChapter)
                            {
                                if (specialValue != null)
                                {
                                    miniImageSprite = GetMiniImage(specialValue);
                                }
                                else
                                {
                                    throw new NullReferenceException("No Full Image Name Specified");
                                }
                            }
                            break;
                        case "full_image":
                            if (m_curChapter == m_requestChapter)
                            {
                                if (specialValue != null)
                                {
                                    fullImageName = specialValue;
                                }
                                else
                                {
                                    throw new NullReferenceException("No Full Image Name Specified");
                                }
                            }
                            break;
                        //Dialogue Character
                        case "left":
                            if (specialValue != null)
                            {
                                CultureInfo info = CultureInfo.CurrentCulture;
                                TextInfo textInfo = info.TextInfo;

                                // Title-cases the name in the current culture, so "left: OLD
                                // SAILOR" gives "Old Sailor".
                                string titleCaseChar = textInfo.ToTitleCase(specialValue.ToLower());

                                m_portraits.PriorityCharacterName = titleCaseChar;
                            }
                            else
                            {
                                throw new NullReferenceException("No Character Name Specified");
                            }
                            break;
                        //Plays a sound
                        case "sound":
                            if (m_curChapter == m_requestChapter)
                            {
                                if (specialValue != null)
                                {
                                    // The value is a file name plus an optional control flag. For
                                    // "rain, control = true", the part after the comma splits on
                                    // '=' into " control " and " true", and the trimmed "true"
                                    // becomes true. Convert.ToBoolean accepts only true or false
                                    // in any letter case, and other text throws a FormatException.
                                    string[] splitSpecialValue = specialValue.Split(',');
                                    string mainSpecialValue = splitSpecialValue[0];
                                    if (splitSpecialValue.Length > 1)
                                    {
                                        string[] splitAudioControlValue = splitSpecialValue[1].Split('=');
                                        if (splitAudioControlValue.Length > 1)
                                        {
                                            displayingSoundClipWithControl = Convert.ToBoolean(splitAudioControlValue[1].Trim());
                                        }
                                    }

                                    soundClip = LoadAndPlaySoundFile(mainSpecialValue);
                                }
                                else
                                {
                                    throw new NullReferenceException("No Sound File Name Specified");
                                }
                            }

                            break;
                        case "delay":
                            if (m_curChapter == m_requestChapter && !m_loading)
                            {
                                // Convert.ToInt32 gives 0 for a null value, so a bare delay tag
                                // sets no wait.
                                SetChoiceAppearanceDelay(Convert.ToInt32(specialValue));
                            }
                            break;
                        // Accepted and ignored here.
                        case "chapters":
                            break;
                        default:
                            // Contains matches anywhere in the tag. Hint tags are left for
                            // SkipChapter, production notes only warn, and everything else is
                            // logged as an error without stopping the step.
                            if (tag.ToLower().Contains("hint "))
                            {
                                break;
                            }
                            else if (tag.ToLower().Contains("production "))
                            {
                                Debug.LogWarning("Production Notes Should Not Be Tags.");
                            }
                            else
                            {
                                Debug.LogError("Unrecognised script tag: \"" + tag + "\".");
                            }
                            break;
                    }
                }
            }

            if (m_curChapter == m_requestChapter)
            {
                // A row is added only for text, a mini image or a sound clip. A full_image tag on
                // a line with empty text therefore adds no row.
                if (!string.IsNullOrEmpty(newText) || miniImageSprite || soundClip)
                {
                    AddStoryText(newText, miniImageSprite, soundClip, displayingSoundClipWithControl, fullImageName, isChapterName);
                }
            }
        }

        //scroll down to bottom of story text to see next text we choose

        m_scrollTimer = 0;

        return newText;
    }

    /// <summary>
    /// The clicked button is disabled first, so repeated clicks cannot request a chapter twice. The
    /// next chapter name is then stored in DisplayChapter and the screen reloads through LoadStory.
    /// </summary>
    private void RequestNextChapter(ChoicePanel choicePanel)
    {
        if (choicePanel)
        {
            choicePanel._choiceButton.interactable = false;
        }

        ClearStory();

        string nextChapterName = GetNextChapter(m_requestChapter);

        m_requestChapter = nextChapterName;
        Debug.Log("Chapter Name Before Request: " + PlayerPrefs.GetString("DisplayChapter"));
        PlayerPrefs.SetString("DisplayChapter", m_requestChapter);
        Debug.Log("Chapter Name After Request: " + PlayerPrefs.GetString("DisplayChapter"));

        StartCoroutine(LoadStory(false));
    }

    /// <summary>
    /// Reads the comma list in the ChapterNames pref. For "A,B,C", "B" gives "C" and "C" gives
    /// null. A name that is not found has index -1 and so gives the first entry, "A". Names are
    /// compared exactly, without trimming.
    /// </summary>
    private string GetNextChapter(string currentChapterName)
    {
        string chapterListStorage = PlayerPrefs.GetString("ChapterNames");

        List<string> chapterList = chapterListStorage.Split(',').ToList();

        int chapterIndex = chapterList.IndexOf(currentChapterName);

        if (chapterIndex < chapterList.Count - 1)
        {
            return chapterList[chapterIndex + 1];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Runs the story without showing it until m_curChapter changes. At each choice point it picks
    /// a random choice, unless a hint tag picks one first, and it records a digit for every
    /// Continue in the same format ReplayChoices reads. It stops with an error if the story cannot
    /// continue. It ends by offering a "Begin Chapter" button.
    /// </summary>
    public void SkipChapter()
    {
        string initialChapter = m_curChapter;
        string nextText = string.Empty;
        int choiceTaken = 0;

        while (initialChapter == m_curChapter)
        {
            if (Story.currentChoices.Count > 0)
            {
                int choiceToJump = UnityEngine.Random.Range(0, Story.currentChoices.Count);
                Story.ChooseChoiceIndex(choiceToJump);
                choiceTaken = choiceToJump;

                // The state is saved right after each choice, so a continue save stands before the
                // line that follows.
                Story.SaveCurrentState();
            }
            if (Story.canContinue)
            {
                // Records the choice that led into this Continue and then resets to 0, so a plain
                // continue records the digit 1.
                RecordStep(choiceTaken);
                choiceTaken = 0;
                nextText = Story.Continue().Trim();
                string tag = string.Empty;
                foreach (string itr in Story.currentTags)
                {
                    tag = itr.ToLower();
                    // Compared to the whole lowercased tag, so only a bare "chapter" tag moves the
                    // chapter here; it follows the same request-tracking rule as UpdateStory.
                    if (tag == "chapter")
                    {
                        if (m_curChapter == m_requestChapter)
                        {
                            m_nextRequestChapter = nextText;
                            m_requestChapter = nextText;
                        }
                        m_curChapter = nextText;
                        if (m_curChapter == m_requestChapter)
                        {
                            ClearStory();
                        }
                    }
                    if (tag.Contains("hint "))
                    {
                        // Each number is a 1-based choice, and "0" means the last one. "hint 2 0"
                        // chooses index 1 and then the last index, saving the state after each
                        // choice. A number that fails to parse, or a choice that fails, is logged
                        // and skipped.
                        tag = tag.Replace("hint ", string.Empty);
                        string[] hintNumbers = tag.Split(' ');
                        int nextSelectionNumber = 0;
                        foreach (var num in hintNumbers)
                        {
                            try
                            {
                                if (num == "0")
                                {
                                    nextSelectionNumber = Story.currentChoices.Count - 1;
                                }
                                else
                                {
                                    nextSelectionNumber = int.Parse(num) - 1;
                                }
                                Story.ChooseChoiceIndex(nextSelectionNumber);
                                choiceTaken = nextSelectionNumber;
                                Story.SaveCurrentState();
                            }
                            catch (Exception e)
                            {
                                //Gross but Hints Are Inconsistent in Ink Scripts
                                Debug.LogException(e, this);

                            }
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("Can't continue, ending skip chapter.");
                break;
            }
        }

        // The chapter's opening line was consumed above without being shown; Begin passes empty
        // text, so UpdateStory pulls the next line.
        ChoicePanel beginPanel = CreateChoiceButton("Begin Chapter");

        beginPanel._choiceButton.onClick.AddListener(() =>
        {
            ContinueStory(string.Empty);
        });

        //refresh layout
        this.gameObject.SetActive(false);
        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// Replaces any pending delay rather than adding to it.
    /// </summary>
    internal void SetChoiceAppearanceDelay(int delaySeconds)
    {
        _currentDelaySeconds = delaySeconds;
    }


    /// <summary>
    /// Clears the old buttons and creates new ones at alpha 0 unless loading. It then waits one
    /// frame so the layout can settle before fitting and measuring. After that it waits out any tag
    /// delay, for example about 2 seconds for "delay: 2", and then for the holder to stop
    /// expanding, before fading the buttons in.
    /// </summary>
    private IEnumerator UpdateChoices(bool isLastChoice, int chosenChoiceIndex, bool isLoading = false)
    {
        _choicesUpdating = true;
        ClearChoices(chosenChoiceIndex);
        CreateChoices(isLastChoice, isLoading);

        yield return null;

        m_choiceButtonsArea.FitParagraphs();
        _choicesHeight = m_choiceButtonsArea._rectTransform.rect.height;

        while (_currentDelaySeconds > 0)
        {
            _currentDelaySeconds -= Time.deltaTime;
            yield return null;
        }
        // The countdown overshoots below zero, for example to -0.01, so it is pinned back to 0.
        _currentDelaySeconds = 0;

        while (m_choiceButtonsArea.isExpanding)
        {
            yield return null;
        }

        m_choiceButtonsArea.FadeInChoices();
        if (isLoading)
        {
            // On the loading path the flag is cleared, and after a short wait the layout is
            // rebuilt and fitted again.
            _choicesUpdating = false;
            yield return new WaitForSeconds(0.025f);
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(m_choiceButtonsArea._rectTransform);
            m_choiceButtonsArea.FitParagraphs();
        }
    }

    private void ClearChoices(int chosenChoiceIndex)
    {
        // The clearing coroutine runs on the holder, spread over _clearChoicesSeconds, and is
        // passed the index of the chosen button.
        m_choiceButtonsArea.StartCoroutine(m_choiceButtonsArea.ClearChoices(_clearChoicesSeconds, chosenChoiceIndex));
    }

    /// <summary>
    /// Picks one kind of button set, in priority order: end of story (no continue and no choices),
    /// then chapter end, then real choices, then a plain continue. A chapter-end line that also has
    /// choices therefore gets the next-chapter button.
    /// </summary>
    private void CreateChoices(bool isLastChoice, bool isLoading = false)
    {
        List<ChoicePanel> newChoices;
        if (!Story.canContinue && Story.currentChoices.Count == 0)
        {
            //end of story
            newChoices = CreateEndOfStoryChoice();
        }
        else if (m_chapterEnd)
        {
            //chapter end
            newChoices = CreateEndOfChapterChoice(isLastChoice);
        }
        else if (Story.currentChoices.Count > 0)
        {
            // Create new choice buttons
            newChoices = CreateMultipleChoices();
        }
        else
        {
            //empty choice buttons
            newChoices = CreateContinueChoice();
        }

        foreach (ChoicePanel newChoice in newChoices)
        {
            // Buttons start hidden so UpdateChoices can fade them in; on loading they are shown at
            // once.
            newChoice._canvasGroup.alpha = isLoading ? 1 : 0;
        }
    }

    private List<ChoicePanel> CreateEndOfStoryChoice()
    {
        ChoicePanel choice = CreateChoiceButton("Back to Title...");
        choice._choiceButton.onClick.AddListener(() => { ReturnToTitle(); });

        List<ChoicePanel> newChoices = new List<ChoicePanel>();
        newChoices.Add(choice);
        return newChoices;
    }

    /// <summary>
    /// While loading, and when this is not the last choice, the click requests the next chapter and
    /// reloads. Otherwise it acts as a continue with index 0.
    /// </summary>
    private List<ChoicePanel> CreateEndOfChapterChoice(bool isLastChoice)
    {
        ChoicePanel choice = CreateChoiceButton(m_nextChapterText);

        if (m_loading && !isLastChoice)
        {
            choice._choiceButton.onClick.AddListener(() => { RequestNextChapter(choice); });
        }
        else
        {
            choice._choiceButton.onClick.AddListener(() => { OnClickChoiceButton(0); });
        }

        List<ChoicePanel> newChoices = new List<ChoicePanel>();
        newChoices.Add(choice);
        return newChoices;
    }

    private List<ChoicePanel> CreateMultipleChoices()
    {
        List<ChoicePanel> newChoices = new List<ChoicePanel>();
        for (int i = 0; i < Story.currentChoices.Count; i++)
        {
            Choice choice = Story.currentChoices[i];
            ChoicePanel choicePanel = CreateChoiceButton(HtmlRemoval.StripTags(choice.text.Trim()));
            // The lambda captures the loop-local choice, so each button keeps its own index; the
            // Ink choice index is used, not the loop counter.
            choicePanel._choiceButton.onClick.AddListener(() => { OnClickChoiceButton(choice.index); });
            newChoices.Add(choicePanel);
        }

        return newChoices;
    }

    private List<ChoicePanel> CreateContinueChoice()
    {
        ChoicePanel choice = CreateChoiceButton(m_continueText);
        choice._choiceButton.onClick.AddListener(() => { OnClickChoiceButton(0); });

        List<ChoicePanel> newChoices = new List<ChoicePanel>();
        newChoices.Add(choice);
        return newChoices;
    }

    /// <summary>
    /// Clicks are ignored while a paragraph is expanding or the buttons are updating.
    /// </summary>
    private void OnClickChoiceButton(int choiceIndex)
    {
        if (_paragraphHolder.currentExpandingPanel || _choicesUpdating)
        {
            //prevent crashes due to quick button clicks
            return;
        }

        // The continue and next-chapter buttons pass 0 with no pending choices, so a choice is
        // chosen only when one exists.
        if (Story.currentChoices.Count > 0)
        {
            Story.ChooseChoiceIndex(choiceIndex);
        }

        // Saving before stepping makes the save stand before the line about to be shown, matching
        // what ReplayChoices rebuilds.
        Story.SaveCurrentState();

        ContinueStory(choiceIndex);
    }

    internal ParagraphPanel AddStoryText(string text, Sprite miniImageSprite, AudioClip soundClip, bool displaySoundPanel, string fullScreenImageName, bool isChapterName)
    {
        // Splits at the first colon only. "OLD SAILOR: Hello: there" gives the speaker "OLD
        // SAILOR" and the text "Hello: there", while a line with no colon is narration.
        string[] splitText = text.Split(new[] { ':' }, 2);

        textNum++;

        ParagraphPanel row = _paragraphHolder.AddParagraph();
        row.name = row.name + "_" + textNum;

        row.isChapterTitle = isChapterName;

        if (miniImageSprite)
        {
            // A mini image row hides the main text area.
            row._miniImagePanel = Instantiate(m_miniImagePrefab, row.transform);
            row._mainArea.gameObject.SetActive(false);
            row._miniImagePanel._miniImage.sprite = miniImageSprite;
        }

        // The control is added only for clips longer than the threshold, 3 s by default, so a 2.5
        // s clip gets none.
        if (soundClip && displaySoundPanel && soundClip.length > _minClipSecondsForAudioControl)
        {
            row._audioControlPanel = Instantiate(m_audioControlPanelPrefab, row.transform);
            row._audioControlPanel.Initialise(SoundManager.Instance.GetStorySFXAudioSource(), soundClip);

            if (!m_loading)
            {
                AudioControlPanel.ActiveAudioControl = row._audioControlPanel;
            }
        }

        if (fullScreenImageName != null)
        {
            row._fullImageName = fullScreenImageName;
            row._fullscreenImageButton = Instantiate(m_fullImageButtonPrefab, row.transform);
            row._fullscreenImageButton._fullScreenImageButton.onClick.AddListener(row.DisplayFullscreenImage);

            if (!m_loading)
            {
                AddFullImage(fullScreenImageName, row);
            }

            // This check comes after the button has been created, so a row already exists when it
            // throws.
            if (!m_fullScreenImageButtonSprite)
            {
                throw new NullReferenceException("No FullScreenImageButtonSprite Assigned in StoryScreen");
            }

            if (row._fullscreenImageButton)
            {
                row._fullscreenImageButton._fullScreenImageButtonImage.sprite = m_fullScreenImageButtonSprite;                
            }

            if (!m_loading)
            {
                // When not loading, the choice area is hidden while the full image is up.
                m_choiceButtonsArea.GetComponent<CanvasGroup>().alpha = 0;
            }
        }


        VerticalLayoutGroup contentLayoutGroup = row._indentRectTransform.GetComponent<VerticalLayoutGroup>();
        contentLayoutGroup.childControlHeight = true;

        string portraitName = null;

        //Checks if its a line of dialogue
        if (splitText.Length > 1)
        {
            row._isDialogue = true;

            CultureInfo info = CultureInfo.CurrentCulture;
            TextInfo textInfo = info.TextInfo;

            string titleCaseChar = textInfo.ToTitleCase(splitText[0].ToLower());

            portraitName = m_portraits.Set(row, titleCaseChar);
            text = splitText[1].Trim();

            row._paragraphText.margin = new Vector4(row._dialogueLeftMargin, row._paragraphText.margin.y, row._dialogueRightMargin, row._paragraphText.margin.w);

            
            // Wraps the speech in quotes: Hello becomes "Hello".
            text = '"' + text;
            text += '"';

            LayoutElement layoutElement = row._paragraphText.GetComponent<LayoutElement>();
            // The text's minimum height matches whichever portrait panel is active, so short lines
            // are not shorter than the portrait.
            if (row._leftPortraitPanel.isActiveAndEnabled)
            {
                layoutElement.minHeight = row._leftPortraitPanel._layoutElement.minHeight;
            }
            else if (row._rightPortraitPanel.isActiveAndEnabled)
            {
                layoutElement.minHeight = row._rightPortraitPanel._layoutElement.minHeight;
            }

            if (splitText[1].Length > 0)
            {
                //Create Character Log
                string chars = PlayerPrefs.GetString("Characters");
                if (!chars.Split(',').Contains(titleCaseChar))
                {
                    if (!string.IsNullOrEmpty(chars))
                    {
                        chars += ",";
                    }
                    chars += titleCaseChar;
                    PlayerPrefs.SetString("Characters", chars);
                }
            }
        }
        else
        {
            // Narration clears the last portrait name.
            Portraits.Instance.lastTextPortraitName = null;
        }

        row.SetFontSize();
        row.SetAccessibilityFont();

        // Text made only of markup, such as "<b></b>", is emptied and the row's vertical padding
        // removed. Dialogue never reaches this, since it is already wrapped in quotes.
        if (HtmlRemoval.StripTags(text.Trim()).Length == 0)
        {
            text = string.Empty;
            row._layoutGroup.padding.top = 0;
            row._layoutGroup.padding.bottom = 0;
        }

        //Displays Story Text
        row._paragraphText.SetText(text);
        _paragraphHeight = row._paragraphText.preferredHeight;

        m_newestCanvas = row._canvasGroup;

        // The row's Save coroutine receives the final text and the portrait name, which is null
        // for narration.
        StartCoroutine(row.Save(text, portraitName));

        return row;
    }

    /// <summary>
    /// Resources.Load returns null when no sprite is at the path, and a null sprite adds no mini
    /// image.
    /// </summary>
    private Sprite GetMiniImage(string _image)
    {
        string actualFileName = "MiniImages/" + _image;
        return Resources.Load<Sprite>(actualFileName);
    }

    /// <summary>
    /// Walks upward from childT, checking each transform that still has a parent; the root itself
    /// is never checked. For child, panel and root, only child and panel are searched. Returns
    /// default(T) when nothing is found.
    /// </summary>
    public static T FindParentWithType<T>(Transform childT)
    {
        var type = default(T);
        for (; childT.parent != null; childT = childT.parent.transform)
        {
            type = childT.GetComponent<T>();
            if (type != null)
                return type;
        }

        return type;
    }

    internal void AddFullImage(string _image, ParagraphPanel paragraph)
    {
        // Only one full image exists at a time; an open one is closed before the new one is made.
        if (m_currentFullImage)
        {
            m_currentFullImage.Close();
            m_currentFullImage = null;
        }

        m_currentFullImage = Instantiate(m_fullImagePrefab, this.transform);

        m_currentFullImage.paragraphPanel = paragraph;
        Image fullScreenImage = m_currentFullImage.fullScreenImage;
        Image fullScreenBottomImage = m_currentFullImage.fullScreenBottomImage;
        string actualFileName = "FullImages/" + _image;

        // The first sprite at the path is the main image and the second, if present, the bottom
        // image. A path with no sprites makes spriteArray[0] throw.
        Sprite[] spriteArray = Resources.LoadAll<Sprite>(actualFileName);
        fullScreenImage.sprite = spriteArray[0];
        if (spriteArray.Length > 1)
        {
            fullScreenBottomImage.sprite = spriteArray[1];
        }
        else
        {
            fullScreenBottomImage.sprite = null;
        }

        // Images whose names start with "chapter", in any case, get a header showing the current
        // chapter after its first "<br>". "Chapter 3<br>The Harbour" shows "The Harbour". For
        // "Chapter 3<br>" the "<br>" ends the string, 13 is not more than 9 + 4, and the whole
        // name is kept.
        if (_image.ToLowerInvariant().StartsWith("chapter"))
        {
            //Sets title at top of chapter image to be the current chapter
            m_currentFullImage.headerCanvasGroup.gameObject.SetActive(true);

            string displayChapter = string.Copy(m_curChapter);

            int lineBreakIndex = displayChapter.IndexOf("<br>");

            if (lineBreakIndex >= 0)
            {
                if (displayChapter.Length > lineBreakIndex + 4)
                {
                    displayChapter = displayChapter.Substring(lineBreakIndex + 4);
                }
            }
            m_currentFullImage.headerText.text = displayChapter;
        }


        //Tie click button function to full image close
        Button fullImageButton = m_currentFullImage.GetComponentInChildren<Button>();
        // The lambda reads the field when clicked, so it closes whichever full image is current at
        // that moment.
        fullImageButton.onClick.AddListener(() => { m_currentFullImage.Close(); });

        //Open Image
        m_currentFullImage.Open();

    }

    private ChoicePanel CreateChoiceButton(string _text)
    {
        ChoicePanel row = m_choiceButtonsArea.AddChoice();

        row._choiceText.SetText(_text);


        row.SetFontSize();
        row.SetAccessibilityFont();
        // Starts hidden; CreateChoices then sets the final alpha.
        row._canvasGroup.alpha = 0;

        return row;
    }

    private void ClearStory()
    {
        //Destroy Saved Paragraphs as Story is Cleared
        ScrollableParagraphHolder.DeleteCachedParagraphs();

        _paragraphHolder.Clear();
    }

    internal void PlayMusic(string _fileName)
    {
        // "stop" in any case stops the music; otherwise a clip is loaded from Music, and a missing
        // clip is ignored.
        if (_fileName.ToLower() == "stop")
        {
            SoundManager.Instance.StopMusic();
        }
        else
        {
            var bgm = Resources.Load("Music/" + _fileName) as AudioClip;
            if (bgm)
                SoundManager.Instance.PlayMusic(bgm);
        }
    }

    private AudioClip LoadAndPlaySoundFile(string _fileName)
    {

        AudioClip sfx = null;
        // "stop" in any case stops the story sound and returns null. Otherwise the clip is loaded
        // from Sounds and played only when not loading, but it is still returned so AddStoryText
        // can build its control panel.
        if (_fileName.ToLower() == "stop")
        {
            SoundManager.Instance.StopStorySound();
        }
        else
        {
            sfx = Resources.Load("Sounds/" + _fileName) as AudioClip;
            if (sfx && !m_loading)
            {
                SoundManager.Instance.PlayStorySfx(sfx);
            }
        }

        return sfx;
    }

    private void DestroyChildren(GameObject _object)
    {
        // Recurses into the children from last to first, but only when there is more than one
        // child, and then destroys the object itself. Exceptions are logged rather than passed up.
        if (_object.transform.childCount > 1)
        {
            for (int i = _object.transform.childCount - 1; i >= 0; i--)
            {
                try
                {
                    DestroyChildren(_object.transform.GetChild(i).gameObject);
                }
                catch (Exception e)
                {
                    Debug.LogException(e, this);
                }
            }
        }

        try
        {
            Destroy(_object);
        }
        catch (Exception e)
        {
            Debug.LogException(e, this);
        }
    }

    private void ReturnToTitle()
    {
        // Saves the end state, deletes the continue save so there is nothing to continue, and
        // marks the story finished before leaving for the title scene.
        Story.SaveEndOfGameState();
        PlayerPrefs.DeleteKey(ExtendedStory._continueSavePlayerPrefString);
        PlayerPrefs.SetInt(ExtendedStory._storyFinishedPlayerPrefString, 1);

        SceneTracker.ChangeScene("Scene_Title");
    }

    [SerializeField] RectTransform hudPanelRect = default;

    // Start is called before the first frame update
    void Start()
    { }

    // Update is called once per frame
    void Update()
    {
        // Places the story area's top just below the HUD panel and sizes it to the space above the
        // choice area. With a screen height of 1920, a HUD at 0 with height 200, and a choice area
        // at 0 with height 400, the height is 1920 - 200 - 400 = 1320.
        m_storyArea.anchoredPosition = new Vector2(m_storyArea.anchoredPosition.x, hudPanelRect.anchoredPosition.y - hudPanelRect.rect.height);
        m_storyArea.sizeDelta = new Vector2(m_storyArea.sizeDelta.x,
            ((RectTransform)transform).sizeDelta.y
            - hudPanelRect.anchoredPosition.y - hudPanelRect.rect.height
            - m_choiceButtonsArea._rectTransform.anchoredPosition.y - m_choiceButtonsArea._rectTransform.rect.height);
    }
}
