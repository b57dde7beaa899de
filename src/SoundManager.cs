/*
 * Owns the music, story sound and interface sound audio sources and keeps mute and vibration
 * settings in PlayerPrefs. Awake publishes the component as Instance and reapplies stored mute
 * flags through ToggleSoundType, which also saves them. With fadeMusic set, PlayMusic runs
 * FadeOutMusic and FadeInMusic together: the first lowers currentFadeFraction, the second waits
 * for it to reach FadeInThreshold, switches the clip and raises it back to 1. Update and
 * LateUpdate apply that fraction to the music volume each frame, and scene loads pick music from
 * sceneNameMusicMap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SoundManager : MonoBehaviour
{
    private const string _vibrationKey = "Vibrate";
    public static SoundManager Instance = null;
    [SerializeField] private AudioSource musicSource;

    /// <summary>
    /// None when idle; the volume scaling in Update and LateUpdate runs only during FadeOut and
    /// FadeIn.
    /// </summary>
    private FadeState musicFadeState = FadeState.None;

    //Crossfades over the course of MusicFadeSeconds.
    float currentFadeFraction = 1.0f;

    public float MusicFadeSeconds = 1.0f;

    [Range(0.01f, 0.5f)]
    public float FadeInThreshold = 0.05f;

    [SerializeField] private AudioSource storySfxSource;
    [SerializeField] private AudioSource interfaceSfxSource;

    [SerializeField] bool fadeMusic = false;
    Coroutine _fadeOutCoroutine;
    Coroutine _fadeInCoroutine;
    [SerializeField]
    SceneNameMusicDictionary sceneNameMusicMap = new SceneNameMusicDictionary();

    enum FadeState
    {
        None = 0,
        FadeOut = 1,
        FadeIn = 2,
    }

    public enum SoundType
    {
        Music,
        StorySFX,
        InterfaceSFX,
    };

    /// <summary>
    /// Gets Vibration State From PlayerPrefs (1=true, 0=false).  Defaults To True If Not Set.
    /// </summary>
    /// <returns></returns>
    internal bool GetVibrationState()
    {
        // A missing key is written as 1, so vibration is on by default and the key exists from
        // then on.
        var vibrationExists = PlayerPrefs.HasKey(_vibrationKey);
        if (!vibrationExists)  // Needed Since SoundManager Might Not Be Present At Runtime.
        {
            PlayerPrefs.SetInt(_vibrationKey, 1);
        }
        int val = PlayerPrefs.GetInt(_vibrationKey);
        var enabled = System.Convert.ToBoolean(val);

        return enabled;
    }

    /// <summary>
    /// Sets Vibration State In PlayerPrefs (1=true, 0=false).
    /// </summary>
    internal void SetVibrationAllowed(bool state)
    {
        PlayerPrefs.SetInt(_vibrationKey, System.Convert.ToInt32(state));
    }

    /// <summary>
    /// Reports unmuted as on; an enum value outside the three cases throws.
    /// </summary>
    internal bool GetSoundState(SoundType soundType)
    {
        AudioSource _soundSource = null;
        switch (soundType)
        {
            case SoundType.Music:
                _soundSource = musicSource;
                break;
            case SoundType.InterfaceSFX:
                _soundSource = interfaceSfxSource;
                break;
            case SoundType.StorySFX:
                _soundSource = storySfxSource;
                break;
            default:
                throw new System.InvalidOperationException("Unrecognised Sound Type Enum Value: " + soundType.ToString());
        }
        return !_soundSource.mute;
    }

    /// <summary>
    /// Playback fraction of the current story clip, so 3 seconds into a 12 second clip gives 0.25.
    /// A time of 0 is reported as 1, and no source or clip gives 0.
    /// </summary>
    internal float GetStorySFXPlayProgress()
    {
        float progress = 0;
        if (storySfxSource != null && storySfxSource.clip != null)
        {
            progress = storySfxSource.time / storySfxSource.clip.length;
            if (progress == 0)
            {
                progress = 1;
            }
        }
        else
        {
            progress = 0;
        }
        return progress;
    }

    void Awake()
    {
        // Another tagged object only triggers a log; this component still becomes Instance, so the
        // last one to wake wins.
        GameObject[] soundManagers = GameObject.FindGameObjectsWithTag("SoundManager");
        if (soundManagers.Length > 1)
        {
            Debug.LogErrorFormat("Existing Sound Manager Found In Scene {0}. This Should Be Removed.", SceneManager.GetActiveScene().name);
        }
        Instance = this;
        transform.position = new Vector2(Screen.width / 2, Screen.height / 2);

        // Toggle Related Sound Types (Mute)...
        foreach (SoundType soundType in System.Enum.GetValues(typeof(SoundType)))  // Iterate Enum...
        {
            // Settings are stored under the enum names, and only types with a saved key are
            // changed; the rest keep the mute state set on their source.
            if (PlayerPrefs.HasKey(soundType.ToString()))   // Get Enum toggle PlayerPref State...
            {
                var enabled = System.Convert.ToBoolean(PlayerPrefs.GetInt(soundType.ToString()));
                ToggleSoundType(soundType, enabled);
            }
        }
    }


    // Handles our "global" Music/Sound settings defaults.
    internal void ToggleSoundType(SoundType soundType, bool state)
    {
        AudioSource _soundSource = null;

        switch (soundType)
        {
            case SoundType.Music:
                _soundSource = musicSource;
                break;
            case SoundType.StorySFX:
                _soundSource = storySfxSource;
                break;
            case SoundType.InterfaceSFX:
                _soundSource = interfaceSfxSource;
                break;
        }
        if (_soundSource == null)
        {
            throw new System.NullReferenceException(string.Format("Audio Source For SoundType {0} Not Found", soundType.ToString()));
        }
        _soundSource.mute = !state;
        PlayerPrefs.SetInt(soundType.ToString(), System.Convert.ToInt32(state));
    }

    #region music
    internal void PlayMusic(AudioClip musicClip)
    {
        // A null clip or the clip already loaded leaves the music alone.
        if (musicClip && musicClip != musicSource.clip)
        {
            if (fadeMusic)
            {
                // Both previous fade coroutines are stopped so only one pair drives
                // currentFadeFraction.
                if (_fadeOutCoroutine != null)
                {
                    StopCoroutine(_fadeOutCoroutine);
                }
                if (_fadeInCoroutine != null)
                {
                    StopCoroutine(_fadeInCoroutine);
                }
                _fadeOutCoroutine = StartCoroutine(FadeOutMusic());
                _fadeInCoroutine = StartCoroutine(FadeInMusic(musicClip));
            }
            else
            {
                musicSource.loop = true;
                musicSource.clip = musicClip;
                musicSource.Play();
            }
        }
    }

    /// <summary>
    /// The loop also ends once FadeInMusic switches the state. With MusicFadeSeconds 1 at 60 frames
    /// per second the fraction drops about 0.017 per frame, reaching 0.05 in roughly 57 frames; it
    /// is then pinned at FadeInThreshold rather than 0, which keeps the division in Update defined.
    /// </summary>
    IEnumerator FadeOutMusic()
    {
        musicFadeState = FadeState.FadeOut;
        // Waits a frame first, so Update divides out the same fraction that LateUpdate applied.
        yield return null;
        while (currentFadeFraction > FadeInThreshold && musicFadeState == FadeState.FadeOut)
        {
            currentFadeFraction -= Time.deltaTime / MusicFadeSeconds;
            yield return null;
        }
        currentFadeFraction = FadeInThreshold;
    }

    IEnumerator FadeInMusic(AudioClip musicClip)
    {
        // Starts together with FadeOutMusic and holds until the fraction has fallen to the
        // threshold, so the new clip starts quiet and rises to full volume.
        while (currentFadeFraction > FadeInThreshold + float.Epsilon)
        {
            yield return null;
        }
        musicFadeState = FadeState.FadeIn;
        musicSource.clip = musicClip;
        musicSource.Play();
        while (currentFadeFraction < 1)
        {
            currentFadeFraction = Mathf.Min(1, currentFadeFraction + Time.deltaTime / MusicFadeSeconds);
            yield return null;
        }
        currentFadeFraction = 1;
        musicFadeState = FadeState.None;
    }

    internal void StopMusic()
    {
        musicSource.Stop();
        musicSource.clip = null;
    }
    #endregion music

    #region sfx
    internal void PlayStorySfx(AudioClip soundClip)
    {
        storySfxSource.clip = soundClip;
        storySfxSource.Play();
        return;
    }

    internal void StopStorySound()
    {
        storySfxSource.Stop();
        storySfxSource.clip = null;
        return;
    }

    internal void PlayInterfaceSfx(AudioClip soundClip)
    {
        interfaceSfxSource.clip = soundClip;
        interfaceSfxSource.Play();
        return;
    }
    #endregion sfx

    #region volumeCrossfade
    /// <summary>
    /// Update divides the fade fraction out and LateUpdate multiplies it back in, so the scaling
    /// does not compound across frames; at a fraction of 0.5 the heard volume is halved while the
    /// stored volume is restored each Update.
    /// </summary>
    private void Update()
    {
        if (musicFadeState == FadeState.FadeIn || musicFadeState == FadeState.FadeOut)
        {
            //cancel out volume modification from MusicAudioFader.
            musicSource.volume /= currentFadeFraction;
        }
    }

    void LateUpdate()
    {
        if (musicFadeState == FadeState.FadeIn || musicFadeState == FadeState.FadeOut)
        {
            musicSource.volume *= currentFadeFraction;
        }
    }
    #endregion volumeCrossfade

    #region scene management
    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    /// <summary>
    /// Scenes with no entry in the map keep the music already playing.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        AudioClip sceneMusic = null;
        sceneNameMusicMap.TryGetValue(scene.name, out sceneMusic);

        if (sceneMusic)
        {
            PlayMusic(sceneMusic);
        }
    }
    #endregion scene management

    internal AudioSource GetStorySFXAudioSource()
    {
        return storySfxSource;
    }
}
