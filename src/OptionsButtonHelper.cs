using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Same flow as the glossary helper, applied to the pause menu.
/// </summary>
public class OptionsButtonHelper : MonoBehaviour
{
    private string m_HomeScene = "Scene_Home";
    float optionalDelaySeconds = 0.1f;

    public void OpenOptions()
    {
        PauseManager.Instance.OpenPauseMenu();
    }

    public void CloseOptions()
    {
        PauseManager.Instance.ClosePauseMenu();
    }

    /// <summary>
    /// Sets ContinueMode before loading home so the home scene can read it.
    /// </summary>
    public void CloseOptionsGoHome()
    {
        PlayerPrefs.SetInt("ContinueMode", 1);
        StartCoroutine(LoadYourAsyncScene());
    }

    IEnumerator LoadYourAsyncScene()
    {
        // The Application loads the Scene in the background as the current Scene runs.

        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(m_HomeScene);

        // Wait until the asynchronous scene fully loads
        while (!asyncLoad.isDone)
        {
            yield return null;
        }

        // Closing after the load also restores the time scale that was stopped while paused.
        PauseManager.Instance.ClosePauseMenu();
    }
}
