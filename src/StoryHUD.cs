/*
 * Shows the player's health and mana on the story HUD, taking values from the story extension
 * setters, storing them, updating the number text and animating a "_Level" float on each fill
 * image's material. Each new value stops the bar's previous animation and starts another, lasting
 * _healthManaChangeSeconds in play or zero while a save loads. A drop in health during play also
 * restarts the combat panel, plays a sound and vibrates when vibration is on. _storyScreen must be
 * assigned before any update, because every update reads its loading flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StoryHUD : MonoBehaviour
{

    /// <summary>
    /// Used as the divisor for the health fill; set only through UpdateMaxHealthDisplay.
    /// </summary>
    private int _currentMaxHealth;

    [Header("Health")]
    [SerializeField]
    private TextMeshProUGUI _maxHealthText;

    [Space(5)]
    [SerializeField]
    private AudioClip _healthLossSoundClip;

    private int _currentHealth;
    [SerializeField]
    private TextMeshProUGUI _healthText;

    [SerializeField]
    private Image _healthSegmentImageTemplate;

    [SerializeField]
    private RectTransform _healthSegmentArea;

    [SerializeField]
    private Image _healthFillImage;

    [Header("Mana")]
    [SerializeField]
    private int _maxMana = 40;

    private int _currentMana;

    [SerializeField]
    private TextMeshProUGUI _manaText;

    public SimpleHealthBar _manaBar;

    [SerializeField]
    private Image _manaFillImage;

    [Header("Player Image")]
    [SerializeField]
    private Image _playerImage;

    [Header("Combat Animation")]
    [SerializeField]
    private Animator _combatPanelAnimator;

    internal StoryScreen _storyScreen;
    List<GameObject> healthSegments = new List<GameObject>();
    Coroutine _healthLerpCoroutine;
    Coroutine _manaLerpCoroutine;

    [SerializeField]
    private float _healthManaChangeSeconds;

    internal void UpdateMaxHealthDisplay(int newMaxHealth)
    {
        _currentMaxHealth = newMaxHealth;
        RefreshHealthGraphicState(_storyScreen.m_loading);
        _maxHealthText.text = string.Format("{0}", _currentMaxHealth);
    }

    internal void UpdateHealthDisplay(int newHealth)
    {

        // Compared before being overwritten; stored health starts at 0, so the first value
        // received is not treated as a loss.
        bool playerHasLostHealth = (newHealth < _currentHealth);

        _currentHealth = newHealth;
        RefreshHealthGraphicState(_storyScreen.m_loading);
        _healthText.text = string.Format("{0}", newHealth);

        if (playerHasLostHealth)
        {
            PlayOnHealthLoss(_storyScreen.m_loading);
        }

    }

    private void PlayOnHealthLoss(bool isLoading)
    {

        if (!isLoading)
        {

            // Deactivating and then reactivating the object restarts its Animator, replaying the
            // combat animation from the start even if it was still running.
            _combatPanelAnimator.gameObject.SetActive(false);
            _combatPanelAnimator.gameObject.SetActive(true);

            if (_healthLossSoundClip)
            {
                SoundManager.Instance.PlayInterfaceSfx(_healthLossSoundClip);
            }

            Debug.Log("Get Vibration State");
            if (SoundManager.Instance.GetVibrationState())
            {
                Debug.Log("Vibration Triggered");

                Vibration.Vibrate(PauseManager.Instance._vibrationLengthSeconds);

            }
        }

    }

    internal void UpdateManaDisplay(int newMana)
    {
        _currentMana = newMana;
        RefreshManaGraphicState(_storyScreen.m_loading);
        _manaText.text = string.Format("{0}", newMana);

    }

    private void RefreshHealthGraphicState(bool isLoading)
    {
        // The material level is the empty fraction: 3 health out of 10 gives 1 - 0.3 = 0.7, and
        // full health gives 0.
        float targetPercentage = 1 - ((float)_currentHealth / _currentMaxHealth);

        // Zero seconds while loading makes LerpMaterialValue skip its loop and set the target at
        // once.
        float targetSeconds
            = isLoading
            ? 0
            : _healthManaChangeSeconds;

        // Stops the earlier animation first, so it cannot write its older target over this one.
        if (_healthLerpCoroutine != null)
        {
            StopCoroutine(_healthLerpCoroutine);
        }
        _healthLerpCoroutine = StartCoroutine(LerpMaterialValue(_healthFillImage.material, "_Level", targetPercentage, targetSeconds));
    }

    private void RefreshManaGraphicState(bool isLoading)
    {
        // Mana uses the serialized _maxMana, 40 by default: 10 mana gives 1 - 0.25 = 0.75.
        float targetPercentage = 1 - ((float)_currentMana / _maxMana);

        float targetSeconds
            = isLoading
            ? 0
            : _healthManaChangeSeconds;

        if (_manaLerpCoroutine != null)
        {
            StopCoroutine(_manaLerpCoroutine);
        }
        _manaLerpCoroutine = StartCoroutine(LerpMaterialValue(_manaFillImage.material, "_Level", targetPercentage, targetSeconds));

    }

    /// <summary>
    /// Reads the starting value when it begins, so an interrupted animation continues from wherever
    /// the level stopped; Mathf.Lerp clamps the fraction at 1.
    /// </summary>
    private IEnumerator LerpMaterialValue(Material material, string valueName, float targetValue, float targetSeconds)
    {
        float currentSeconds = 0;
        float timeFraction = 0;

        float startingValue = material.GetFloat(valueName);

        while (currentSeconds < targetSeconds)
        {
            // Waits a frame before each step, so the first change shows on the next frame.
            yield return null;
            currentSeconds += Time.deltaTime;
            timeFraction = currentSeconds / targetSeconds;
            material.SetFloat(valueName, Mathf.Lerp(startingValue, targetValue, timeFraction));
        }

        // animation completed

        material.SetFloat(valueName, targetValue);

    }

    private void SetHealthSegmentsState(int health)
    {
        for (int i = 0; i < healthSegments.Count; i++)
        {

            // Segment i shows its first child once health reaches i + 1: health 2 with 4 segments
            // fills the first two.
            bool testValue = (health >= i + 1);

            healthSegments[i].transform.GetChild(0).gameObject.SetActive(testValue);

        }

    }

    private void SetHealthSegments(int maxHealth)
    {

        if (maxHealth < healthSegments.Count)
        {
            // Trims from the end: 5 segments and maxHealth 3 removes index 4, then index 3.
            for (int i = healthSegments.Count; i > maxHealth; i--)
            {
                healthSegments.RemoveAt(i - 1);
            }

        }
        else if (maxHealth > healthSegments.Count)
        {

            for (int i = healthSegments.Count; i < maxHealth; i++)
            {
                // Each copy is created under _healthSegmentArea and then activated explicitly.
                Image healthSegment = GameObject.Instantiate(_healthSegmentImageTemplate, _healthSegmentArea);
                healthSegments.Add(healthSegment.gameObject);

                healthSegment.gameObject.SetActive(true);
            }

        }

    }

}
