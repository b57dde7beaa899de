using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GlossaryButtonHelper : MonoBehaviour
{
    private string m_HomeScene = "Scene_Home";
    float optionalDelaySeconds = 0.1f;

    public void OpenGlossary()
    {
       GlossaryManager.Instance.OpenGlossary();
    }

    public void CloseGlossary()
    {
        GlossaryManager.Instance.CloseGlossary();
    }

    /// <summary>
    /// Sets ContinueMode before the home scene loads so that scene can read it.
    /// </summary>
    public void CloseGlossaryGoHome()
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

        // Closed only after the load completes, so the glossary stays visible until the home scene
        // is ready.
        GlossaryManager.Instance.CloseGlossary();
    }
}
