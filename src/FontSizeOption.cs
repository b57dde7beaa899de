/*
 * Maps five named font sizes to point values and applies the chosen one. Start picks the stored or
 * default size and ticks the matching toggle, and SetFontSizeIndex lets UI toggles pick a size by
 * position. Each change writes the point value and the ContinueMode flag to PlayerPrefs, has
 * PauseManager reapply fonts, and relabels the button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FontSizeOption : MonoBehaviour
{
    [SerializeField] private List<Toggle> _toggleList = new List<Toggle>();

    [SerializeField] private Button _button;
    [SerializeField] private TextMeshProUGUI _buttonText;

    public enum FontSize{
        Extra_Small,
        Small,
        Medium,
        Large,
        Extra_Large
    }

    /// <summary>
    /// SortedList keeps keys in enum order, so Keys[i] and _toggleList[i] both run from Extra_Small
    /// to Extra_Large.
    /// </summary>
    public static readonly SortedList<FontSize, int> _fontLabelSizeMap = new SortedList<FontSize, int>()
    {
        { FontSize.Extra_Small, 40 },
        { FontSize.Small, 50 },
        { FontSize.Medium, 60 },
        { FontSize.Large, 70 },
        { FontSize.Extra_Large, 80 }
    };

    public static FontSizeOption Instance;
    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        FontSize fontSize = FontSize.Medium;

        // check if the key exists
        if (PlayerPrefs.HasKey("FontSize"))
        {
            // go to the nearest size
            fontSize = GetNearestFontSize(PlayerPrefs.GetInt("FontSize"));
        } 
        else 
        {
            fontSize = PauseManager.Instance._fontSizeDefault;
        }

        SetFontSize(fontSize);

        // Assumes the toggles are listed in enum order; index 2 is Medium.
        _toggleList[(int)fontSize].isOn = true;
    }

    private FontSize GetNearestFontSize(int fontSizeInt) {
        int distance = 0;
        int min = Int32.MaxValue;
        FontSize nearestFontSize = FontSize.Medium;

        foreach (KeyValuePair<FontSize,int> item in _fontLabelSizeMap)
        {
            distance = Math.Abs(item.Value - fontSizeInt);
            // Strict less-than keeps the first of two equally near sizes, so a stored 55 resolves
            // to Small, not Medium.
            if (distance < min) {
                min = distance;
                nearestFontSize = item.Key;
            }
        }

        return nearestFontSize;
    }

    public void SetFontSizeIndex(int fontSizeIndex) {
        SetFontSize(_fontLabelSizeMap.Keys[fontSizeIndex]);
    }

    private void SetFontSize(FontSize newFontSize){
        int fontSizeInt = _fontLabelSizeMap[newFontSize];
        PlayerPrefs.SetInt("FontSize", fontSizeInt);
        PlayerPrefs.SetInt("ContinueMode", 1);      // to save a checkpoint at the next paragraph

        PauseManager.Instance.SetFontInParagraphs();

        // Extra_Large is shown as Extra Large.
        _buttonText.text = newFontSize.ToString().Replace("_", " ");
    }

}
