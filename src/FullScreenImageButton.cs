/*
 * Holds the fullscreen image button's parts and applies text styling passed down from
 * ParagraphPanel. Both labels take the stored FontSize unscaled, and the font is whatever the
 * caller resolved.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

// attach to fullscreen image button prefab
public class FullScreenImageButton : MonoBehaviour
{
    [SerializeField] internal Button _fullScreenImageButton = null;
    [SerializeField] internal Image _fullScreenImageButtonImage = null;
    [SerializeField] internal TextMeshProUGUI _fullScreenImageButtonText = null;
    [SerializeField] internal TextMeshProUGUI _fullScreenImageButtonInstructionText = null;

    internal void SetFontSize() {
        _fullScreenImageButtonText.fontSize = PlayerPrefs.GetInt("FontSize");
        _fullScreenImageButtonInstructionText.fontSize = PlayerPrefs.GetInt("FontSize");
    }

    /// <summary>
    /// Receives the paragraph's resolved font rather than reading the preference itself.
    /// </summary>
    internal void SetAccessibilityFont(TMP_FontAsset paragraphFont) {
        _fullScreenImageButtonText.font = paragraphFont;
        _fullScreenImageButtonInstructionText.font = paragraphFont;
    }
}
