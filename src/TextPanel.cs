/*
 * Glossary text panel attached to a ParagraphPanel. Attaching it to a different panel reapplies
 * the text size and font from PlayerPrefs and PauseManager; Close detaches it and destroys its
 * GameObject.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TextPanel : MonoBehaviour
{
    [SerializeField]
    private ParagraphPanel _paragraphPanel;

    [SerializeField]
    internal TextMeshProUGUI _text;

    [SerializeField]
    private Image _border;

    internal ParagraphPanel ParagraphPanel
    {
        get
        {
            return _paragraphPanel;
        }

        set
        {
            SetParagraphPanel(value);
        }
    }

    private void SetParagraphPanel(ParagraphPanel value)
    {
        // Assigning the same panel again skips the restyling.
        if (_paragraphPanel == value)
        {
            return;
        }

        _paragraphPanel = value;

        SetFontSize();
        SetAccessibilityFont();
    }

    internal void EnableBorder()
    {
        _border.gameObject.SetActive(true);
    }

    internal void SetFontSize()
    {
        int size = PauseManager.Instance.FontSizeDefaultInt;
        // A saved FontSize overrides the default size.
        if (PlayerPrefs.HasKey("FontSize"))
        {
            size = PlayerPrefs.GetInt("FontSize");
        }
        // Scaled down for the glossary; size 30 with a fraction of 0.8 gives 24.
        _text.fontSize = size * StoryScreen.Instance._glossaryFontSizeFraction;
    }

    internal void SetAccessibilityFont()
    {
        bool useAccessibilityFont = false;
        if (PlayerPrefs.HasKey(ChangeFontOption._playerPrefsKey))
        {
            // Any nonzero stored int means the accessibility font is used.
            useAccessibilityFont = Convert.ToBoolean(PlayerPrefs.GetInt(ChangeFontOption._playerPrefsKey));
        }

        var nextFont = useAccessibilityFont ? PauseManager.Instance._accessibilityFont : PauseManager.Instance._defaultFont;
        _text.font = nextFont;
    }

    public void Close()
    {
        // Clears the paragraph panel's reference first, so it does not keep pointing at a
        // destroyed panel; this needs a panel to be assigned.
        _paragraphPanel._glossaryTextPanel = null;
        Destroy(gameObject);
    }
}
