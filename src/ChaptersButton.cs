/*
 * Makes the required Button clickable only while PlayerPrefs holds the chapter-save key list,
 * checking again each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ChaptersButton : MonoBehaviour
{
    [SerializeField]
    private Button _button;
    
    private void Awake()
    {
        // Replaces any inspector reference with the Button that RequireComponent guarantees on
        // this same object.
        _button = GetComponent<Button>();
    }

    private void OnEnable()
    {
        bool hasChapterData = PlayerPrefs.HasKey(ExtendedStory._chapterSaveKeysPlayerPrefString);
        _button.interactable = hasChapterData;
    }
}
