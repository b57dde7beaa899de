/*
 * Turns a click on the first Button found on this object or its children into a return to the
 * previous scene through SceneTracker.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackButton : MonoBehaviour
{
    // Use this for initialization
    void Start ()
    {
        Button button = GetComponentInChildren<Button>();
        // The listener is added at Start, so a Button created later under this object is not
        // wired.
        button.onClick.AddListener( () => { Back(); } );
    }
	
    private void Back()
    {
        SceneTracker.LoadLastScene();
    }
}
