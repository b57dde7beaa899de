/*
 * Wires the first child Button so a click stores the ContinueMode preference and then changes to
 * the scene named in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeSceneButton : MonoBehaviour
{
    [SerializeField]
    private string m_NextScene;

    // Use this for initialization
    void Start ()
    {
        Button button = GetComponentInChildren<Button>();
        button.onClick.AddListener( () => { ChangeScene(); } );
    }
	
    private void ChangeScene()
    {
        // Written before the scene change, so the value is already stored when the next scene
        // loads.
        PlayerPrefs.SetInt("ContinueMode", 1);
        SceneTracker.ChangeScene(m_NextScene);
    }
}
