/*
 * Opens the app's store page through a market URL built from Application.identifier.
 */
using UnityEngine;

public class StoreLinker : MonoBehaviour
{
    [SerializeField] private string _appleStoreId;

    public void OpenStoreLink()
    {
        Application.OpenURL("market://details?id=" + Application.identifier);
    }
}
