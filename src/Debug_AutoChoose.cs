using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class Debug_AutoChoose : MonoBehaviour
{
	private Toggle _autoChooseToggle;
	[SerializeField]
	private StoryScreen _storyScreen;

	private Ink.Runtime.Story Story => _storyScreen.Story;

	private void Awake()
	{
		_autoChooseToggle = GetComponent<Toggle>();
	}

	private void Start()
	{
		StartCoroutine(PickChoices());
	}

	/// <summary>
	/// Runs for the object's whole lifetime. After the first continue, every later pass waits 0.5
	/// seconds, even while the toggle is off.
	/// </summary>
	private IEnumerator PickChoices()
	{
		var wait = false;

		while (true)
		{
			// Autoplay
			if (_autoChooseToggle.isOn)
			{

				// Close the expanded full image if we have one
				if (_storyScreen.m_currentFullImage)
				{
					_storyScreen.m_currentFullImage.Close();
				}

				// if there isn't an expanding panel
				if (!_storyScreen._paragraphHolder.currentExpandingPanel)
				{
					// if there is only one choice
					if (Story.currentChoices.Count == 1)
					{
						Story.ChooseChoiceIndex(0);
					}

					// continue the story
					if (Story.canContinue)
					{
						_storyScreen.ContinueStory(string.Empty);
						wait = true;
					}
				}
			}

			if (wait)
			{
				yield return new WaitForSeconds(0.5f);
			}
			else
			{
				yield return null;
			}
		}
	}

	private void Update()
	{
	}
}
