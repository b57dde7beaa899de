/*
 * Chapter menu entry; OpenChapter records its save key as the progress to load, then opens the
 * story scene.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChapterButton : MonoBehaviour
{
	/// <summary>
	/// Null while the chapter is locked.
	/// </summary>
	public string _chapterPlayerPrefKey;
	internal Button button;
	internal TextMeshProUGUI text;

	public virtual void Awake()
	{
		button = GetComponentInChildren<Button>();
		text = GetComponentInChildren<TextMeshProUGUI>();
	}

	public void OpenChapter()
	{
		PlayerPrefs.SetString(ExtendedStory._progressPlayerPrefKeyToLoad, _chapterPlayerPrefKey);
		SceneTracker.ChangeScene("Story Mode");
	}
}
