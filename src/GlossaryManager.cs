/*
 * Scene-wide GlossaryManager.Instance that shows and hides the glossary canvas and looks up the
 * TextPanel for a term in the text loader's map.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlossaryManager : MonoBehaviour
{
    [SerializeField]
    internal TextLoader _glossaryTextLoader;
    
    [SerializeField]
    private Canvas _glossaryCanvas;

    [SerializeField]
    private UnityEngine.UI.ScrollRect _scrollRect;
    
    public static GlossaryManager Instance;
    public void Awake()
    {
        if (Instance)
        {
            Debug.LogErrorFormat("Existing Glossary Manager Found In Scene {0}. This Should Be Removed.", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }
        // A later instance still replaces the earlier one, after logging the error.
        Instance = this;
    }

    public void OpenGlossary()
    {
        _glossaryCanvas.gameObject.SetActive(true);
        // 1 is the top of the scroll view, so each opening starts at the first entry.
        _scrollRect.verticalNormalizedPosition = 1f;
    }

    public void CloseGlossary()
    {
        _glossaryCanvas.gameObject.SetActive(false);
    }

    internal TextPanel GetPanelForTerm(string dataString)
    {
        TextPanel ret = null;
        if (_glossaryTextLoader._termTextPanelMap.TryGetValue(dataString, out ret))
        {
            return ret;
        }

        // An unknown term throws KeyNotFoundException instead of returning null.
        throw new KeyNotFoundException(string.Format("({0}) Not Found In Glossary Terms", dataString));
    }

}
