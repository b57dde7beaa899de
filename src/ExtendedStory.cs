using Ink.Runtime;
using UnityEngine;
using System.Linq;

public class ExtendedStory : Story
{
    public ExtendedStory(string jsonString) : base(jsonString)
    {

    }

    int _undoDepth = 0;
    /// <summary>
    /// Keys: one continue slot, a comma list of chapter names, and per-chapter saves under
    /// "ChapterSave:&lt;name&gt;".
    /// </summary>
    internal static string _continueSavePlayerPrefString = "ContinueSave";
    internal static string _chapterSaveKeysPlayerPrefString = "ChapterSaveKeys";
    internal static string _chapterSavePlayerPrefString = "ChapterSave";
    internal static string _progressPlayerPrefKeyToLoad = "ProgressKeyToLoad";
    internal static string _savedParaNumsPlayerPrefString = "SavedParagraphs";

    internal static string _endOfGameSavePlayerPrefString = "EndOfGameSave";
    internal static string _storyFinishedPlayerPrefString = "StoryFinished";
    internal int ChapterNum { get; set; }


    public void SaveCurrentState()
    {
        var json = state.ToJson();
        PlayerPrefs.SetString(_continueSavePlayerPrefString, json);
    }

    internal void SaveChapterState(string newChapterName)
    {
        var json = state.ToJson();
        var currentChaptersList = PlayerPrefs.GetString(_chapterSaveKeysPlayerPrefString);
        // The chapter list is comma separated, so a chapter name containing a comma splits into
        // several entries.
        currentChaptersList += "," + newChapterName.Trim();
        var currentChaptersNoEmpty = StoryExtensions.RemoveEmpties(currentChaptersList);
        var currentNewChaptersNoDuplicates = StoryExtensions.RemoveDuplicates(currentChaptersNoEmpty);
        var chaptersArray = currentNewChaptersNoDuplicates.Split(char.Parse(","));

        foreach (var chapter in chaptersArray)
        {
            // Writes when any listed chapter lacks a save, yet always stores under newChapterName;
            // an existing chapter with a save is not overwritten.
            if (!PlayerPrefs.HasKey(_chapterSavePlayerPrefString + ":" + chapter))
            {
                PlayerPrefs.SetString(_chapterSaveKeysPlayerPrefString, currentNewChaptersNoDuplicates);
                PlayerPrefs.SetString(_chapterSavePlayerPrefString + ":" + newChapterName, json);
            }
        }

        var olist = chaptersArray.ToList();

        // Index in the deduplicated list, or -1 when the untrimmed name does not match its trimmed
        // entry.
        ChapterNum = olist.IndexOf(newChapterName);
    }

    // Note : don't overwrite this. This should always be the most recent complete, finished ending,
    // so this value should persist until the player has reached the very end of the game again.
    // This is what the button on the menu screen should use to restart the game to the developers desired "this is the end of the story" state,
    // since there is no other way to do this with ink.
    public void SaveEndOfGameState()
    {
        var json = state.ToJson();
        PlayerPrefs.SetString(_endOfGameSavePlayerPrefString, json);
    }

    internal void LoadProgress(string progressJSON)
    {
        try
        {
            // A null JSON surfaces here as NullReferenceException and is rethrown with a clearer
            // message.
            state.LoadJson(progressJSON);
            this.LoadVariables();
        }
        catch (System.NullReferenceException)
        {
            throw new System.NullReferenceException("Save State Is Null");
        }
    }
}
