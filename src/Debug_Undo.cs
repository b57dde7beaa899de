/*
 * Drops the last recorded choice digit and reloads the current scene in continue mode, so the
 * story replays the shorter choice list.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Debug_Undo : MonoBehaviour
{
	/// <summary>
	/// Debug function to undo the last choice
	/// </summary>
	public void UndoButtonClicked()
	{
		string choices = PlayerPrefs.GetString("Choices");

		// Needs at least two digits, so the first choice is never removed.
		if (!string.IsNullOrEmpty(choices) && choices.Length > 1)
		{
			// scrap the last digit
			choices = choices.Substring(0, choices.Length - 1);

			PlayerPrefs.SetString("Choices", choices);
			PlayerPrefs.SetInt("ContinueMode", 1);
			PlayerPrefs.SetString(ExtendedStory._progressPlayerPrefKeyToLoad, ExtendedStory._continueSavePlayerPrefString);

			string sceneName = SceneManager.GetActiveScene().name;
			SceneManager.LoadSceneAsync(sceneName);
		}
	}
}
