using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The portrait beside a dialogue paragraph: the character's picture and name.
/// </summary>
public class PortraitPanel : MonoBehaviour
{
    [SerializeField] internal LayoutElement _layoutElement;
    [SerializeField] internal TextMeshProUGUI _nameText;
    [SerializeField] internal Image _portraitImage;
    [SerializeField] internal CanvasGroup _canvasGroup;
    internal string _spritePath;
}
