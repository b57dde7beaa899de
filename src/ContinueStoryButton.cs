/*
 * Continue button on the chapter menu that points the base ChapterButton at the continue-save key
 * and, on each enable, shows exactly one of three labels. A finished-story record shows restart;
 * otherwise a continue save shows continue, and with neither it shows begin.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ContinueStoryButton : ChapterButton {

    [SerializeField]
    private TextMeshProUGUI _beginText;

    [SerializeField]
    private TextMeshProUGUI _continueText;

    [SerializeField]
    private TextMeshProUGUI _restartText;

    public override void Awake()
    {
        base.Awake();
        
        // Swaps in the continue-save key after the base Awake has run.
        _chapterPlayerPrefKey = ExtendedStory._continueSavePlayerPrefString;
    }
    
    private void OnEnable()
    {
        bool hasContinueSave = PlayerPrefs.HasKey(ExtendedStory._continueSavePlayerPrefString);
        bool hasStoryRecord = PlayerPrefs.HasKey(ExtendedStory._storyFinishedPlayerPrefString);
        
        // A finished story takes priority, so restart shows even when a continue save also exists.
        if (hasStoryRecord)
        {
            _restartText.gameObject.SetActive(true);
            
            _beginText.gameObject.SetActive(false);
            _continueText.gameObject.SetActive(false);
        }
        else
        {
            _restartText.gameObject.SetActive(false);
            
            _beginText.gameObject.SetActive(!hasContinueSave);
            _continueText.gameObject.SetActive(hasContinueSave);
        }
    }
}
