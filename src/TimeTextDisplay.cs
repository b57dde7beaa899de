/*
 * Shows whole seconds as minutes and zero-padded seconds, e.g. 95 gives 1 and 35, and 65 gives 1
 * and 05.
 */
using TMPro;
using UnityEngine;

public class TimeTextDisplay : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _minutesText;
    [SerializeField] private TextMeshProUGUI _secondsText;

    internal void SetTime(int seconds) {
        int minutes = seconds / 60;
        int displaySeconds = seconds % 60;
        SetTime(minutes, displaySeconds);
    }

    internal void SetTime(int minutes, int seconds) {
        _minutesText.text = string.Format("{0:0}", minutes);
        _secondsText.text = string.Format("{0:00}", seconds);
    }
}
