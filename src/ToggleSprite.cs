/*
 * Shows exactly one of two images, matching a toggle's on or off state.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleSprite : MonoBehaviour
{
    [SerializeField] Image _onSprite;
    [SerializeField] Image _offSprite;

    public void Toggle(bool state) {
        _onSprite.enabled = state;
        _offSprite.enabled = !state;
    }
}
