using UnityEngine;
using TMPro;

/// <summary>
/// Has no behaviour; it only forces a TextMeshPro component on the object.
/// </summary>
[RequireComponent(typeof(TextMeshProUGUI))]
public class LoadTextAsset : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

}
