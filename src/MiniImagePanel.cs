/*
 * Shows a small image whose opacity is set from a fraction passed straight into the CanvasGroup
 * alpha.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MiniImagePanel : MonoBehaviour
{
    [SerializeField] internal Image _miniImage = null;
    [SerializeField] CanvasGroup _canvasGroup;

    internal void SetAlphaFraction(float heightFraction)
    {
        _canvasGroup.alpha = heightFraction;
    }
}
