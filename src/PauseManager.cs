/*
 * Scene singleton that holds the story fonts, default font size and vibration length, and runs the
 * pause menu. Opening shows the menu, disables any StoryScreen and stops time; closing enables
 * that same screen again and sets time back to 1. When HasReset is set (by ResetStory), closing
 * from a story scene reloads the active scene and hides the menu only after the load finishes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PauseManager : MonoBehaviour
{
    [SerializeField]
    private GameObject pauseMenu;

    [SerializeField]
    internal TMP_FontAsset _defaultFont;

    [SerializeField]
    internal TMP_FontAsset _menuFont;

    [SerializeField]
    internal TMP_FontAsset _accessibilityFont;

    private StoryScreen _openStorySceneScreen;
    
    [SerializeField]
    internal FontSizeOption.FontSize _fontSizeDefault;
    internal int FontSizeDefaultInt
    {
        get
        {
            // Turns the inspector's enum setting into a point size through FontSizeOption's label
            // map.
            return FontSizeOption._fontLabelSizeMap[_fontSizeDefault];
        }
    }

    public static PauseManager Instance;

    [SerializeField]
    private bool _hasReset;
    public bool HasReset
    {
        get
        {
            return _hasReset;
        }

        internal set
        {
            _hasReset = value;
        }
    }

    [SerializeField]
    internal float _vibrationLengthSeconds = 0.15f;

    public void Awake()
    {
        // The tag search finds this object too, so more than one result means a duplicate; the
        // newest still becomes Instance.
        var managers = GameObject.FindGameObjectsWithTag("PauseManager");
        if (managers.Length > 1)
        {
            UnityEngine.Debug.LogErrorFormat("Existing Pause Manager Found In Scene {0}. This Should Be Removed.", SceneManager.GetActiveScene().name);
        }
        Instance = this;
    }

    public void OpenPauseMenu()
    {
        pauseMenu.SetActive(true);

        // Cached so ClosePauseMenu enables the same screen it disabled here.
        _openStorySceneScreen = FindObjectOfType<StoryScreen>();
        if (_openStorySceneScreen)
        {
            _openStorySceneScreen.enabled = false;
        }

        // A time scale of 0 stops time-scaled movement and animation while the menu is open.
        Time.timeScale = 0f;
    }

    public void ClosePauseMenu()
    {
        if (_openStorySceneScreen)
        {
            _openStorySceneScreen.enabled = true;

            if (HasReset)
            {
                // After a reset, the menu stays visible while the scene reloads.
                StartCoroutine(ClosePauseMenuCoroutine());
            }
            else
            {
                pauseMenu.SetActive(false);
            }
        }
        else
        {
            pauseMenu.SetActive(false);
        }

        Time.timeScale = 1f;

        // Cleared as soon as the close is handled; the coroutine does not read it.
        HasReset = false;
    }

    IEnumerator ClosePauseMenuCoroutine()
    {
        // The Application reloads the current Scene in the background.

        string sceneName = SceneManager.GetActiveScene().name;

        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName);

        // Wait until the asynchronous scene fully loads
        while (!asyncLoad.isDone)
        {
            yield return null;
        }

        pauseMenu.SetActive(false);
    }

    /// <summary>
    /// Applies the current font settings to the open story screen's paragraphs and choice buttons;
    /// does nothing when no StoryScreen exists.
    /// </summary>
    internal void SetFontInParagraphs()
    {
        StoryScreen scene = FindObjectOfType<StoryScreen>();
        if (scene)
        {
            scene._paragraphHolder.SetFont();
            scene.m_choiceButtonsArea.SetFont();
        }
    }
}
