/*
 * Wires a child Button to wipe the saved story progress from PlayerPrefs and the paragraph cache.
 * It also sets PauseManager.HasReset, so the next close of the pause menu reloads the scene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ResetStory : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start ()
    {
        Button button = GetComponentInChildren<Button>();
        button.onClick.AddListener( () => { ResetPressed(); } );
    }

    private void ResetPressed()
    {
        // Set before the data is wiped, so ClosePauseMenu reloads the scene instead of only hiding
        // the menu.
        PauseManager.Instance.HasReset = true;
        Reset();
    }

    internal static void Reset()
    {
        ScrollableParagraphHolder.DeleteCachedParagraphs();
        PlayerPrefs.DeleteKey(ExtendedStory._progressPlayerPrefKeyToLoad);
        PlayerPrefs.DeleteKey(ExtendedStory._continueSavePlayerPrefString);
        // Chapter saves are listed as comma-separated keys; "1,2" deletes the save prefix plus
        // ":1" and ":2". A missing list reads as "", which gives one empty key.
        var chapterKeyData = PlayerPrefs.GetString(ExtendedStory._chapterSaveKeysPlayerPrefString);
        string[] keys = chapterKeyData.Split(',');
        foreach(string key in keys)
        {
            PlayerPrefs.DeleteKey(ExtendedStory._chapterSavePlayerPrefString + ":" + key);
        }
        // The key list is deleted last because the loop above needs it to find each chapter save.
        PlayerPrefs.DeleteKey(ExtendedStory._chapterSaveKeysPlayerPrefString);

        // Random saves
        PlayerPrefs.DeleteKey(StoryExtensions.Random_Values_PlayerPrefs_Name);

        PlayerPrefs.DeleteKey("DisplayChapter");
    }
}
