/*
 * Keeps the accessibility-font toggle in sync with a stored 0/1 preference. When the toggle
 * changes, it stores the new value, sets the ContinueMode flag and has PauseManager reapply fonts
 * to the paragraphs.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

public class ChangeFontOption : MonoBehaviour
{
    [SerializeField] private Toggle toggle = null;

    internal static string _playerPrefsKey = "UseAccessibilityFont";

    void Awake() {
        if (PlayerPrefs.HasKey(_playerPrefsKey)) {
            var useAccessibilityFont = Convert.ToBoolean(PlayerPrefs.GetInt(_playerPrefsKey));
            toggle.isOn = useAccessibilityFont;
        }
    }

    public void ToggleAccessibilityFont(bool state) {
        PlayerPrefs.SetInt(_playerPrefsKey, Convert.ToInt32(state)); 
        PlayerPrefs.SetInt("ContinueMode", 1);

        PauseManager.Instance.SetFontInParagraphs();
    }
}
