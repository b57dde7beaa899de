/*
 * Opens the URL field's address through Application.OpenURL when OpenLink is called, for example
 * from a button event.
 */
using UnityEngine;

public class OpenURL : MonoBehaviour
{
    public string URL;

    public void OpenLink()
    {
        Application.OpenURL(URL);
    }
}
