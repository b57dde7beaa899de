/*
 * Drives one audio clip's play/pause button, progress bar and time labels, with at most one panel
 * active across all instances. Initialise registers the panel in a static list and stores the
 * shared static AudioSource and this panel's clip. Pressing play goes through the
 * ActiveAudioControl setter, which resets every other panel's display and makes this one active.
 * Update then mirrors the sound manager's playback progress onto the active panel only.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AudioControlPanel : MonoBehaviour
{
    private ToggleSprite _playOrPauseToggle;
    private static List<AudioControlPanel> AudioControlPanelList = new List<AudioControlPanel>();
    [SerializeField] private Image _progressBarBorder;
    [SerializeField] private Image _progressBarFill;
    private float _totalBorderWidth;

    /// <summary>
    /// Static, so all panels pause and unpause the same source, which is the last one passed to
    /// Initialise.
    /// </summary>
    private static AudioSource _audioSource = null; 
    private AudioClip _audioClip;

    private static AudioControlPanel _activeAudioControl = null;
    public static AudioControlPanel ActiveAudioControl {
        get {
            return _activeAudioControl;
        }
        set {
            SetActiveAudioControl(value);
        }
    }

    [Header("Time Displays")]
    [SerializeField] private TimeTextDisplay _currentTimeDisplay;
    [SerializeField] private TimeTextDisplay _totalTimeDisplay;
    private static void SetActiveAudioControl(AudioControlPanel value) {
        foreach (AudioControlPanel acp in AudioControlPanelList) {
            // Stop only resets the toggle, bar and elapsed time; it does not touch the audio
            // source.
            if (acp != value) acp.Stop();
        }
        value.Play();
    }

    private void Play() {
        // The clip is started only when the active panel changes; pressing play on the already
        // active panel just unpauses.
        if (this != ActiveAudioControl) {
            _activeAudioControl = this;
            SoundManager.Instance.PlayStorySfx(ActiveAudioControl._audioClip); 
        }
        _audioSource.UnPause();
        _playOrPauseToggle.Toggle(true);
    }

    private void Stop() {
        _playOrPauseToggle.Toggle(false);
        SetBarWidth(0);
        _currentTimeDisplay.SetTime(0);
    }

    private void Awake() {
        _totalBorderWidth = _progressBarBorder.rectTransform.rect.width;
        _playOrPauseToggle = GetComponentInChildren<ToggleSprite>();
    }

    private void OnDestroy() {
        AudioControlPanelList.Remove(this);
    }

    internal void Initialise(AudioSource audioSource, AudioClip soundClip) {
        AudioControlPanelList.Add(this);
        _audioSource = audioSource;
        _audioClip = soundClip;
        _totalTimeDisplay.SetTime((int)_audioClip.length);
    }

    private void Update() {
        if (_audioSource && ActiveAudioControl == this) {
            var progress = SoundManager.Instance.GetStorySFXPlayProgress();
            SetBarWidth(progress);
            // At progress 1 the full clip length is shown instead of the source's current time,
            // e.g. a 95.6 s clip reads 1:35.
            var currentSeconds = progress == 1 ? (int)_audioClip.length : (int)_audioSource.time;
            _currentTimeDisplay.SetTime(currentSeconds);
        }
    }

    private void SetBarWidth(float widthFraction) {
        // Fill width is a fraction of the border width read in Awake: a 400-unit border at
        // progress 0.25 gives 100.
        var newWidth = _totalBorderWidth * widthFraction;
        _progressBarFill.rectTransform.sizeDelta = new Vector2(newWidth, _progressBarFill.rectTransform.sizeDelta.y);
    }

    public void SetPlayOrPausedState(bool state) {
        if (state == false) {
            PauseButtonPressed();
        } else {
            PlayButtonPressed();
        }
    }

    private void PlayButtonPressed()
    {
        ActiveAudioControl = this;
    }

    private void PauseButtonPressed()
    {
        _audioSource.Pause();
    }

    public void Replay() {
        // Called directly so the clip restarts even when this panel is already active, where the
        // Play path would only unpause.
        SoundManager.Instance.PlayStorySfx(_audioClip);
        ActiveAudioControl = this;
    }
}
