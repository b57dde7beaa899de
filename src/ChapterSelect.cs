/*
 * Builds the chapter menu from the ink story's global tags and unlocks the entries that are
 * recorded as saved. Start resets the collections and clears the stored display chapter when the
 * ink asset's name differs from the stored version. It then creates one locked button per distinct
 * chapter name and unlocks the names listed in the saved-chapter preference. Finally it lets the
 * debug component attach its buttons, which needs m_buttonsCreated already filled.
 * RefreshChapterButtons can be called again later to re-sync the locks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ink.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ChapterSelect : MonoBehaviour
{
	[SerializeField]
	internal TextAsset m_inkJSONAsset;
	[SerializeField]
	private Transform m_buttonArea;
	[SerializeField]
	private ChapterButton m_buttonPrefab;

	internal Dictionary<string, ChapterButton> m_buttonsCreated;
	private List<string> m_chapterNames;
	private int m_playedChapters;
	private Dictionary<string, List<string>> m_taggedContent;

	[SerializeField]
	private Debug_AddUnlockButtons _debug_AddUnlockButtons;

	internal void Start()
	{
		m_playedChapters = 0;
		m_chapterNames = new List<string>();
		m_taggedContent = new Dictionary<string, List<string>>();
		m_buttonsCreated = new Dictionary<string, ChapterButton>();

		ScriptVersionCheck();
		CreateChapterButtons();
		RefreshChapterButtons();
		_debug_AddUnlockButtons.AddUnlockButtons();
	}

	private void CreateChapterButtons()
	{
		var story = new ExtendedStory(m_inkJSONAsset.text);

		foreach (var tag in story.globalTags)
		{
			// Global tags look like "Chapters: A, B, C": the text before the first colon is the
			// type, and the data is the part after it, up to any further colon.
			var splitString = tag.Split(':');
			var tagType = splitString[0].Trim();

			var tagData = splitString[1].Trim();

			switch (tagType)
			{
				case "Chapters":

					var chapters = tagData.Split(',').ToList();
					foreach (var chapter in chapters)
					{
						var chapterName = chapter.Trim();
						CreateChapterButtonFromString(chapterName);
					}
					// Stores the names in creation order, with duplicates excluded, as one
					// comma-joined string.
					PlayerPrefs.SetString("ChapterNames", string.Join(",", m_chapterNames));

					break;
			}
		}
	}

	private void CreateChapterButtonFromString(string chapterName)
	{
		// A repeated name keeps its first button, so duplicates in the tag list yield one entry.
		if (m_buttonsCreated.ContainsKey(chapterName))
			return;

		ChapterButton newButton = Instantiate(m_buttonPrefab, m_buttonArea.transform);
		m_buttonsCreated.Add(chapterName, newButton);
		m_chapterNames.Add(chapterName);

		newButton.text.text = chapterName;

		// Every button starts locked; RefreshChapterButtons decides which ones to enable.
		newButton.button.interactable = false;
	}

	internal void RefreshChapterButtons()
	{
		string savedChaptersString = PlayerPrefs.GetString(ExtendedStory._chapterSaveKeysPlayerPrefString);

		// A chapter unlocks only when its name exactly matches a saved entry, case included.
		List<string> savedChapters = new List<string>(savedChaptersString.Split(','));

		// Go throguh the created buttons
		foreach (KeyValuePair<string, ChapterButton> kvp in m_buttonsCreated)
		{
			var chapterName = kvp.Key;
			var button = kvp.Value;

			// if the created button is in the list of saved chapters, unlock it
			if (savedChapters.Contains(chapterName))
			{
				// For a chapter named "Lake", the key is the chapter-save prefix, a colon and
				// "Lake"; OpenChapter later hands this key to the story scene.
				string chapterSaveKey = ExtendedStory._chapterSavePlayerPrefString + ":" + chapterName;

				button._chapterPlayerPrefKey = chapterSaveKey;


				button.button.interactable = true;
			}
			else
			{
				// Make sure we clear it if not.
				button._chapterPlayerPrefKey = null;
				button.button.interactable = false;
			}
		}
	}

	private void ScriptVersionCheck()
	{
		// The ink asset's name serves as the script version stored between runs.
		string savedVersion = PlayerPrefs.GetString("InkScriptVersion");

		// Check for new version of the game
		if (m_inkJSONAsset.name != savedVersion)
		{
			// Hard reset display chapter
			PlayerPrefs.DeleteKey("DisplayChapter");
			PlayerPrefs.SetString("InkScriptVersion", m_inkJSONAsset.name);
		}
	}

	public void DebugUnlockAllGalleryImages()
	{
		PlayerPrefs.SetString("Characters", "Whiro,Hura,Maia,Kaha,Anika,Moko,Hine,Ahi,Erina,Turehu,Hokioi,Rata,Nikau,Moa,Greyskin,Ariana");
		PlayerPrefs.SetString("FullImages", "Moko Dream,Chapter 1 A Guardian's Calling,Manga Scout,Manga Queen,Hura,Kaha,Chapter 2 The Storyteller,Maia Hut,Anika,Chapter 3 The Price of Peace,Moko,Wardogs Swamp,Chapter 4 The Bird Cage,Maia Cage,Kaha Cage,Maia Escape Alone,Homer Tunnel,Hinenui,Chapter 5 The Land Beyond,Winding Path,Maia and Kiore,Chapter 6 Dreams of Grey,Whiro Underworld,Chapter 7 Seeking The Forbidden,Hokioi,Turehu,Chapter 8 A Matter of Trust,Fairy Guides,Waterfall,Chapter 9 A Parting of Fate,Plateau,Moa,Chapter 10 Manga Country,5 Manga,Lakeside,Chapter 11 Lake of Dreams,Manga Village Outside,Canoe Escape");
	}
}
