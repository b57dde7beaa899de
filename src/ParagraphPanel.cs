/*
 * Displays one story paragraph: its text, an optional left or right portrait, and an optional
 * fullscreen image button, audio controls and glossary popup. Font size and font are recomputed
 * from PlayerPrefs and pushed down to the fullscreen button and any glossary popup. Save writes
 * the paragraph's text, dialogue flag and portrait state to a file keyed by its sibling index and
 * appends that index to a PlayerPrefs list. Load applies such data back onto a panel.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.Serialization.Formatters.Binary;

[RequireComponent(typeof(RectTransform))]
public class ParagraphPanel : MonoBehaviour
{
    internal Transform _myTransform;
    private ParagraphHolder _holder;

    [SerializeField] internal Image _image = null;
    internal RectTransform _paragraphTextTransform = null;
    [SerializeField] internal TextMeshProUGUI _paragraphText;
    [SerializeField] internal bool _isDialogue = false;
    [SerializeField] internal PortraitPanel _leftPortraitPanel;
    [SerializeField] internal PortraitPanel _rightPortraitPanel;
    [SerializeField] internal RectTransform _indentRectTransform;
    [SerializeField] internal LayoutGroup _layoutGroup;
    [SerializeField] internal LayoutElement _verticalSpacer;   // to add spacing to top and bootom of expanded image panels

    [SerializeField] internal RectTransform _rectTransform;
    [SerializeField] internal LayoutGroup _childLayoutGroup;
    [SerializeField] internal Canvas _canvas;
    [SerializeField] internal CanvasGroup _canvasGroup;

    [SerializeField] internal RectTransform _mainArea;


    [Header("Optional Components, Spawned From Prefabs")]
    [Header("Fullscreen Image Button")]
    [SerializeField] internal FullScreenImageButton _fullscreenImageButton = null;
    /// <summary>
    /// Image name handed to the story screen when the fullscreen button is pressed.
    /// </summary>
    internal string _fullImageName;

    [Header("Mini Image")]
    [SerializeField] internal MiniImagePanel _miniImagePanel;

    [Header("Audio Controls")]
    [SerializeField] internal AudioControlPanel _audioControlPanel;

    [Header("Glossary Text Panel")]
    [SerializeField] internal TextPanel _glossaryTextPanel;

    [SerializeField] internal float _dialogueLeftMargin;
    [SerializeField] internal float _dialogueRightMargin;



    /// <summary>
    /// Chapter titles get their own font size fraction and, unless the accessibility font is on,
    /// the menu font.
    /// </summary>
    internal bool isChapterTitle = false;

    /// <summary>
    /// Setting starts a coroutine, so the panel's GameObject must be active. The holder is stored
    /// before the coroutine's first yield, so the getter returns it at once.
    /// </summary>
    internal ParagraphHolder Holder { 
        get {
            return _holder;
        } 
        set {
            StartCoroutine(SetHolder(value));
        }
    }

    IEnumerator SetHolder(ParagraphHolder value) {
        _holder = value;
        yield return new WaitForEndOfFrame();
        if (!_holder._storyScreen.m_loading) {
        }
    }

    void Awake() {
        _myTransform = GetComponent<Transform>();
        // Cached for AlignImageHolders, which reads the text's height.
        _paragraphTextTransform = _paragraphText.GetComponent<RectTransform>();
    }

    internal void SetFontSize() {
        if (!PlayerPrefs.HasKey("FontSize")) {
            // The first panel to run seeds the preference from its prefab's text size.
            PlayerPrefs.SetInt("FontSize", (int)_paragraphText.fontSize);        // initial setup
        }

        _paragraphText.fontSize = PlayerPrefs.GetInt("FontSize");

        // Dialogue takes precedence over chapter title, e.g. a stored 60 with a dialogue fraction
        // of 0.9 gives 54.
        if (_isDialogue) {
            _paragraphText.fontSize *= StoryScreen.Instance._dialogueFontSizeFraction;
        } else if (isChapterTitle) {
            _paragraphText.fontSize *= StoryScreen.Instance._chapterTitleFontSizeFraction;
        }

        if (_fullscreenImageButton) {
            // The fullscreen button applies the stored size without either fraction.
            _fullscreenImageButton.SetFontSize();
        }

        if (_glossaryTextPanel) {
            _glossaryTextPanel.SetFontSize();
        }
    }

    internal void SetAccessibilityFont() {
        bool useAccessibilityFont = false;
        if (PlayerPrefs.HasKey(ChangeFontOption._playerPrefsKey)) {
            useAccessibilityFont = System.Convert.ToBoolean(PlayerPrefs.GetInt(ChangeFontOption._playerPrefsKey));
        }

        // The accessibility font wins; otherwise chapter titles use the menu font and other
        // paragraphs the default font.
        var paragraphFont = useAccessibilityFont ? PauseManager.Instance._accessibilityFont : isChapterTitle ? PauseManager.Instance._menuFont : PauseManager.Instance._defaultFont;
        _paragraphText.font = paragraphFont;

        if (_fullscreenImageButton) {
            // The button gets the same font as this text, while the glossary panel resolves its
            // own.
            _fullscreenImageButton.SetAccessibilityFont(paragraphFont);
        }

        if (_glossaryTextPanel) {
            _glossaryTextPanel.SetAccessibilityFont();
        }
    }

    [Space(10)]
    [Header("Other")]
    [SerializeField] private float colorChangeSeconds = 1;
    internal void SetTextColor(Color textColor, bool doLerp)
    {
        // Only the RGB channels change; the text's existing alpha is kept.
        _paragraphText.color = new Color(textColor.r, textColor.g, textColor.b, _paragraphText.color.a);
    }

    /// <summary>
    /// Opens this paragraph's full image again, hiding the button's image and the choices while it shows.
    /// </summary>
    public void DisplayFullscreenImage() {
        _holder._storyScreen.AddFullImage(_fullImageName, this);
        // The button's image is hidden by disabling its Canvas, and the choice area is faded to
        // zero alpha through its CanvasGroup.
        _fullscreenImageButton._fullScreenImageButtonImage.GetComponent<Canvas>().enabled = false;
        _holder._storyScreen.m_choiceButtonsArea.GetComponent<CanvasGroup>().alpha = 0;
    }

    // make sure image and text line up with top line of paragraph
    internal void AlignImageHolders() {

        LayoutElement portraitElement = null;

        // determine which is active
        if (_leftPortraitPanel.isActiveAndEnabled) {
            portraitElement = _leftPortraitPanel._layoutElement;
        } else if (_rightPortraitPanel.isActiveAndEnabled) {
            portraitElement = _rightPortraitPanel._layoutElement;
        }

        // minHeight only grows: a 120 minimum with 180-high text becomes 180, while 90-high text
        // leaves it at 120.
        if (portraitElement) {
            portraitElement.minHeight = Mathf.Max(portraitElement.minHeight, 
                _paragraphTextTransform.sizeDelta.y);
        }
    } 

    private ParagraphData.PortraitPosition GetPortraitPosition() {
        ParagraphData.PortraitPosition portraitPosition = ParagraphData.PortraitPosition.None;
        // Uses activeSelf, the portrait's own flag, unlike AlignImageHolders, which needs the
        // panel active in the hierarchy and enabled.
        if (_leftPortraitPanel.gameObject.activeSelf) {
            portraitPosition = ParagraphData.PortraitPosition.Left;
        } else if (_rightPortraitPanel.gameObject.activeSelf) {
            portraitPosition = ParagraphData.PortraitPosition.Right;
        }

        return portraitPosition;
    }

    private string GetPortraitCharacterName() {
        PortraitPanel portraitPanel;
        if (_leftPortraitPanel.gameObject.activeSelf) {
            portraitPanel = _leftPortraitPanel;
        } else if (_rightPortraitPanel.gameObject.activeSelf) {
            portraitPanel = _rightPortraitPanel;
        } else {
            // No active portrait gives null, as it does in the sprite path lookup below.
            return null;
        }

        Debug.Log("Save Character Name: " + portraitPanel._nameText.text);
        return portraitPanel._nameText.text;
    }

    private string GetPortraitCharacterPath() {
        PortraitPanel portraitPanel;
        if (_leftPortraitPanel.gameObject.activeSelf) {
            portraitPanel = _leftPortraitPanel;
        } else if (_rightPortraitPanel.gameObject.activeSelf) {
            portraitPanel = _rightPortraitPanel;
        } else {
            return null;
        }

        return portraitPanel._spritePath;
    }

    public IEnumerator Save(string text, string displayName = null) {
        // wait and let IconLayoutElement do its thing
        yield return new WaitForSeconds(0.1f);

        ParagraphData data = new ParagraphData();
        // The sibling index is both the saved order and the file's suffix: the fourth child, index
        // 3, writes ParagraphInfo_3.dat.
        data._order = this.transform.GetSiblingIndex();
        data._text = text;
        data._portraitPosition = GetPortraitPosition();
        data._isDialogue = _isDialogue;
        data._portraitCharacterName = displayName;
        data._portraitSpritePath = GetPortraitCharacterPath();
    
        BinaryFormatter bf = new BinaryFormatter();
        string filePath = Application.persistentDataPath + "/ParagraphInfo_" + data._order + ".dat";

        // save saved paragraph numbers
        string savedParagraphNumString = PlayerPrefs.GetString(ExtendedStory._savedParaNumsPlayerPrefString);
        // Indices are joined by ';' with none before the first, so saving index 3 after "0;1;2"
        // stores "0;1;2;3".
        if (!string.IsNullOrEmpty(savedParagraphNumString)) {
            savedParagraphNumString += ';';
        }
        savedParagraphNumString += data._order;
        PlayerPrefs.SetString(ExtendedStory._savedParaNumsPlayerPrefString, savedParagraphNumString);

        // BinaryFormatter needs ParagraphData to be marked serializable, or Serialize throws.
        using (FileStream file = File.Open(filePath, FileMode.OpenOrCreate))
            bf.Serialize(file, data);
    }

    internal IEnumerator Load(ParagraphData data) {
        // The saved order is not read here; only text, dialogue flag and portrait are restored.
        _paragraphText.text = data._text;
        _isDialogue = data._isDialogue;

        PortraitPanel portraitPanel = null;

        // None leaves both portrait panels as they were.
        switch (data._portraitPosition) {
            case ParagraphData.PortraitPosition.None:
                break;
            case ParagraphData.PortraitPosition.Left:
                portraitPanel = _leftPortraitPanel;
                break;
            case ParagraphData.PortraitPosition.Right:
                portraitPanel = _rightPortraitPanel;
                break;
        }

        if (portraitPanel) {
            portraitPanel.gameObject.SetActive(true);

            LayoutElement paraTextLayoutElement = _paragraphText.GetComponent<LayoutElement>();
            // The text is given at least the portrait's minimum height.
            paraTextLayoutElement.minHeight = portraitPanel._layoutElement.minHeight;

            // The name label's y position is reset to 0, keeping its x.
            portraitPanel._nameText.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(portraitPanel._nameText.transform.GetComponent<RectTransform>().anchoredPosition.x, 0);
            portraitPanel._nameText.text = data._portraitCharacterName;
            // The sprite is loaded from Resources by the path Save took from the portrait's
            // _spritePath.
            portraitPanel._portraitImage.sprite = Resources.Load<Sprite>(data._portraitSpritePath);
        }

        // Callers yielding on Load resume only after this 0.1 s wait.
        yield return new WaitForSeconds(0.1f);
    }

}
