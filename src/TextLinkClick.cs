using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Turns a tap on a link in the text into an event carrying the link's id.
/// </summary>
[RequireComponent(typeof(TextMeshProUGUI))]
public class TextLinkClick : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private UnityCustomStringEvent _onLinkClicked;
    private TextMeshProUGUI _text;

    private void Awake() {
        _text = GetComponent<TextMeshProUGUI>();
    }

    public void OnPointerClick(PointerEventData eventData) {
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(_text, eventData.position, null);
        if (linkIndex >= 0) {
            _onLinkClicked.Invoke(_text.textInfo.linkInfo[linkIndex].GetLinkID());
        }
    }
}
