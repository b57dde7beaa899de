/*
 * Binds a UI Toggle to one sound type's mute setting, forwarding each change along a chain of
 * further toggles so one switch can control several types.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class SoundToggle : MonoBehaviour
{
    Toggle toggle;
    [SerializeField] SoundManager.SoundType _soundType;
    [SerializeField] SoundToggle _nextSoundToggle;

    private void OnEnable()
    {
        toggle = GetComponent<Toggle>();
        // Only the last toggle in a chain reads its state from the manager.
        if (!_nextSoundToggle)
        {
            toggle.isOn = SoundManager.Instance.GetSoundState(_soundType);
        }
    }

    public void ToggleSound(bool state)
    {
        SoundManager.Instance.ToggleSoundType(_soundType, state);

        if (_nextSoundToggle)
        {
            _nextSoundToggle.ToggleSound(state);
        }
    }
}
