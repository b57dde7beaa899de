using System;
using UnityEngine;

public class Debug_UnlockAllChapters : MonoBehaviour
{
	[SerializeField]
	private ChapterSelect _chapterSelect;

	[SerializeField]
	private TextAsset _storyTextAsset;

	public void DebugUnlock()
	{
		PlayStoryThrough();
		_chapterSelect.RefreshChapterButtons();
	}

	/// <summary>
	/// Plays the whole story from the start, saving state at every chapter tag and once more at the
	/// end.
	/// </summary>
	private void PlayStoryThrough()
	{
		var story = new ExtendedStory(_storyTextAsset.text);

		int overrideChoice = -1;
		// Keep going until end
		while (story.canContinue || story.currentChoices.Count > 0)
		{
			//while loop to continue until the chapter name is the end
			if (story.currentChoices.Count > 0)
			{
				int choice = 0;

				// The override applies to the next choice only. A value of 0 means the last
				// option, n means index n-1, and -1 means no override.
				if (overrideChoice >= 0)
				{
					if (overrideChoice == 0)
					{
						choice = story.currentChoices.Count - 1;
					}
					else
					{
						choice = overrideChoice - 1;
					}

					overrideChoice = -1;
				}

				story.ChooseChoiceIndex(choice);
			}

			// Walk Through The Story
			string text = story.Continue().Trim();

			// Get the tags
			foreach (var t in story.currentTags.ToArray())
			{
				// Break the tag into its parts
				string[] tagParts = t.Split(':');

				// Determine what the tag is telling us to do with the tagged UI
				// Do whatever needs to be done depending on the tag
				switch (tagParts[0].Trim().ToLower())
				{
					// "Chapter"
					// This is a save tag
					case "chapter":
						// Save the current progress
						story.SaveChapterState(text);
						break;

					case "hint":
						// get the value
						string hint = tagParts[1].Trim().Replace("hint ", string.Empty);

						overrideChoice = Convert.ToInt32(hint);
						break;

				}
			}
		}

		// save current progress
		story.SaveEndOfGameState();
	}
}
