/*
 * Sizes and styles one choice entry. Each LateUpdate copies the button's current rect height into
 * the LayoutElement's preferred height, so the parent layout allots the button's real height, and
 * the font methods read the stored size and accessibility preference.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(LayoutElement))]
[RequireComponent(typeof(CanvasGroup))]
public class ChoicePanel : MonoBehaviour
{
    internal ChoicesParagraphHolder holder;
    internal RectTransform _rectTransform;
    internal LayoutElement _element;
    internal LayoutGroup _layoutGroup;
    internal CanvasGroup _canvasGroup;
    [SerializeField] internal TextMeshProUGUI _choiceText;
    [SerializeField] internal Button _choiceButton;
    [SerializeField] private float _choiceFontSizeFraction = 1f;

    void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        _element = GetComponent<LayoutElement>();
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    private void LateUpdate() {
        SetHeight();
    }

    private void SetHeight() {        
        _element.preferredHeight = ((RectTransform)_choiceButton.transform).rect.height;
    }

    internal void SetFontSize() {
        // Stored size times this panel's fraction, e.g. 60 * 0.8 gives 48.
        _choiceText.fontSize = PlayerPrefs.GetInt("FontSize") * _choiceFontSizeFraction;
    }

    internal void SetAccessibilityFont() {
        bool useAccessibilityFont = false;
        if (PlayerPrefs.HasKey(ChangeFontOption._playerPrefsKey)) {
            useAccessibilityFont = Convert.ToBoolean(PlayerPrefs.GetInt(ChangeFontOption._playerPrefsKey));
        }

        // With no stored preference the menu font is used; choices never take the default
        // paragraph font.
        var paragraphFont = useAccessibilityFont ? PauseManager.Instance._accessibilityFont : PauseManager.Instance._menuFont;
        _choiceText.font = paragraphFont;
    }
}
