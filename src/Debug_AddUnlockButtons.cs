using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ChapterSelect))]
public class Debug_AddUnlockButtons : MonoBehaviour
{
	private ChapterSelect _chapterSelect;

	[SerializeField]
	private Button _buttomTemplate;

	private void Awake()
	{
		_chapterSelect = GetComponent<ChapterSelect>();
	}

	/// <summary>
	/// Gives each chapter button a copy of the template that opens the story at that chapter.
	/// </summary>
	internal void AddUnlockButtons()
	{
		foreach (var chapterButton in _chapterSelect.m_buttonsCreated)
		{
			string chapterName = chapterButton.Key;
			Button unlockButton = Instantiate(_buttomTemplate, chapterButton.Value.transform);
			unlockButton.gameObject.SetActive(true);
			unlockButton.onClick.AddListener(() => OpenStoryAtChapter(chapterName));
		}
	}

	/// <summary>
	/// Stores the default choices up to the chapter, then opens the story in continue mode, whose
	/// replay of those choices lands there.
	/// </summary>
	private void OpenStoryAtChapter(string chapterName)
	{
		MakeDefaultChoicesUntilChapter(chapterName);
		PlayerPrefs.SetInt("ContinueMode", 1);
		PlayerPrefs.SetString(ExtendedStory._progressPlayerPrefKeyToLoad, ExtendedStory._continueSavePlayerPrefString);
		SceneTracker.ChangeScene("Story Mode");
	}

	/// <summary>
	/// Plays a fresh story from the start, taking choice 0 unless a hint says otherwise, until it
	/// reaches a chapter line whose text equals chapterName. That path is then stored under
	/// "Choices". If the story ends first, nothing is stored.
	/// </summary>
	private void MakeDefaultChoicesUntilChapter(string chapterName)
	{
		var story = new ExtendedStory(_chapterSelect.m_inkJSONAsset.text);
		story.BindFunctions();
		story.BindVariablesObservers();

		string currentText = string.Empty;

		string choicesToSave = string.Empty;

		int currentChoice = 0;

		while (story.canContinue || story.currentChoices.Count > 0)
		{
			//while loop to continue until the chapter name is the end
			if (story.currentChoices.Count > 0)
			{
				story.ChooseChoiceIndex(currentChoice);
			}

			// Walk Through The Story
			currentText = story.Continue().Trim();

			// For choices
			choicesToSave += currentChoice + 1;
			currentChoice = 0;

			// Check for chapter name
			foreach (string tag in story.currentTags)
			{
				var cleanTag = tag.ToLower().Trim();



				// "hint 3" picks index 2 at the next choice, and "hint 0" picks the last choice.
				// If several numbers appear, the last parseable one wins, and unparseable ones are
				// logged.
				if (cleanTag.StartsWith("hint "))
				{
					cleanTag = cleanTag.Replace("hint ", string.Empty);

					var digits = cleanTag.Split(' ');

					foreach (string digit in digits)
					{
						try
						{

							if (digit == "0")
							{
								currentChoice = story.currentChoices.Count - 1;
							}
							else
							{
								currentChoice = int.Parse(digit) - 1;
							}
						}
						catch (Exception e)
						{
							Debug.LogException(e, this);
						}
					}
					// Once a hint tag is handled, the remaining tags on this line, including a
					// chapter tag, are not examined.
					break;
				}

				else if (cleanTag == "chapter")
				{
					Debug.Log("Chapter Tag Found");
					// does the text match the chapter we're looking for
					string chapterNameInScript = currentText;

					// remove new line character
					chapterNameInScript = chapterNameInScript.Replace("\n", string.Empty);

					Debug.Log("Chapter Name Searched For: (" + chapterName + ")");
					Debug.Log("Chapter Name In Script: (" + chapterNameInScript + ")");

					if (chapterNameInScript == chapterName)
					{
						Debug.Log("Chapter Found In Debug Unlock");
						// then end the loop
						PlayerPrefs.SetString("Choices", choicesToSave);
						return;
					}
				}
			}
		}

		if (story.hasError)
		{
			foreach (var error in story.currentErrors)
			{
				Debug.LogError("INK: " + error);
			}
		}
	}
}
