/*
 * Plays the assigned clip through SoundManager's interface channel when PlaySound is called, and
 * also on each enable if that option is ticked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonSound : MonoBehaviour
{
    [SerializeField]
    private AudioClip _soundClip;

    [SerializeField]
    private bool _playOnEnable;

    public void OnEnable()
    {
        if (_playOnEnable)
        {
            PlaySound();
        }
    }

    public void PlaySound()
    {
        // An unassigned clip only logs a warning naming the object and returns, so SoundManager is
        // never called without a clip.
        if (!_soundClip)
        {
            Debug.LogWarningFormat("Button {0} Has No Sound Clip But Is Trying To Play Sound", gameObject.name);
            return;
        }
        SoundManager.Instance.PlayInterfaceSfx(_soundClip);
    }

}
