/*
 * Holds the story's choice panels in a layout column and animates it. AddChoice instantiates
 * panels into _choiceList, FitParagraphs sums their heights and resizes the holder through
 * ExpandToHeight, and FadeInChoices waits for the paragraph holder to stop expanding before fading
 * the panels in and enabling their buttons. ClearChoices fades out the unchosen panels, then the
 * chosen one, and FadeChoices destroys any panel whose curve ends at zero alpha. The isExpanding
 * and _choicesScrollingIn flags show which animation is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChoicesParagraphHolder : MonoBehaviour
{
    [SerializeField] internal StoryScreen _storyScreen;
    [SerializeField] ChoicePanel _choicePrefab;
    public List<ChoicePanel> _choiceList = new List<ChoicePanel>();

    [SerializeField] private float minHeight = 500;
    [SerializeField] private float topMargin = 45;
    [SerializeField] private float bottomMargin = 45;
    [SerializeField] protected float yOverlap = 0;
    [SerializeField] private float choicesExpandSeconds = 1f;
    [SerializeField] private float choiceScrollInSeconds = 0.75f;
    [SerializeField] private float _perChoiceXInset = 0f;
    private float choiceYOffset;

    private void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
    }

    public void Start()
    {
        _rectTransform.anchoredPosition = new Vector2(0f, bottomMargin);
    }

    internal RectTransform _rectTransform;

    /// <summary>
    /// The target height is topMargin plus each panel's height plus yOverlap per panel, never less
    /// than minHeight: with topMargin 45, panels of 100 and 120 and yOverlap -10 it is 245, so 500
    /// is used.
    /// </summary>
    internal void FitParagraphs()
    {
        var count = _choiceList.Count;
        ChoicePanel choice;
        float prevY = topMargin;

        for (int i = 0; i < count; i++)
        {
            choice = _choiceList[i];

            prevY += choice._rectTransform.rect.height;
            prevY += yOverlap;
        }

        float expandTo = Mathf.Max(minHeight, Mathf.Abs(prevY));
        // While the story screen is loading the height jumps at once instead of animating.
        float seconds = _storyScreen.m_loading ? 0f : choicesExpandSeconds;
        // A call made during an expansion is dropped, so the height follows only the target chosen
        // when that expansion started.
        if (!isExpanding)
        {
            if (!Mathf.Approximately(_rectTransform.sizeDelta.y, expandTo))
            {
                StartCoroutine(ExpandToHeight(expandTo, seconds));
            }
        }
    }

    internal bool isExpanding = false;

    internal bool _choicesScrollingIn = false;
    Coroutine _fadeInCoroutine;
    Coroutine _fadeInChoicesCoroutine;
    [SerializeField] AnimationCurve _choicesFadeInCurve;
    [SerializeField] AnimationCurve _unchosenFadeOutCurve;
    [SerializeField] AnimationCurve _chosenFadeOutCurve;

    /// <summary>
    /// Drives LayoutElement.preferredHeight with SmoothStep and stops only when the laid-out
    /// sizeDelta is within 0.05 of the target, which needs the layout pass to apply the value;
    /// isExpanding stays true one frame after the height is pinned.
    /// </summary>
    IEnumerator ExpandToHeight(float targetHeight, float targetSeconds)
    {
        LayoutElement layout = GetComponent<LayoutElement>();
        isExpanding = true;
        float currentSeconds = 0;
        float startHeight = _rectTransform.sizeDelta.y;

        while (true)
        {
            float newHeight;
            if (targetSeconds == 0)
            {
                newHeight = targetHeight;
            }
            else
            {
                newHeight = Mathf.SmoothStep(startHeight, targetHeight, currentSeconds / targetSeconds);
            }
            layout.preferredHeight = newHeight;
            yield return null;
            currentSeconds += Time.deltaTime;
            {
                var sizeDelta = _rectTransform.sizeDelta;
                if (Mathf.Abs(sizeDelta.y - targetHeight) <= 0.05f)
                {
                    break;
                }
            }
        }

        layout.preferredHeight = targetHeight;
        _rectTransform.sizeDelta = new Vector2(_rectTransform.sizeDelta.x, targetHeight);
        yield return null;
        isExpanding = false;
    }

    internal void SetFont()
    {
        foreach (ChoicePanel choice in _choiceList)
        {
            choice.SetFontSize();
            choice.SetAccessibilityFont();
        }
        FitParagraphs();
    }

    internal ChoicePanel AddChoice()
    {
        // Can run before Awake, so the transform is fetched here too.
        if (_rectTransform == null)
        {
            _rectTransform = GetComponent<RectTransform>();
        }
        var newChoice = Instantiate<ChoicePanel>(_choicePrefab, transform);

        // New panels take the paragraphs' width and keep the prefab's height.
        var width = _storyScreen._paragraphHolder.GetParagraphTargetWidth();
        newChoice._rectTransform.sizeDelta = new Vector2(width, newChoice._rectTransform.rect.height);

        newChoice.holder = this;
        // List order is creation order, so the story's index of a choice picks its panel.
        _choiceList.Add(newChoice);
        return newChoice;
    }

    internal void FadeInChoices()
    {
        if (_fadeInChoicesCoroutine != null)
        {
            StopCoroutine(_fadeInChoicesCoroutine);
        }
        _fadeInChoicesCoroutine = StartCoroutine(FadeInChoicesCoroutine());
    }

    private IEnumerator FadeInChoicesCoroutine()
    {
        // Waits until no paragraph panel is expanding, so choices do not fade in while text above
        // them is still moving.
        while (_storyScreen._paragraphHolder.currentExpandingPanel)
        {
            yield return null;
        }

        _choicesScrollingIn = true;
        if (_fadeInCoroutine != null)
        {
            StopCoroutine(_fadeInCoroutine);
        }
        // A copy, so later changes to _choiceList do not alter the set being faded; the buttons
        // enabled afterward are those in the list at that time.
        var choicesCopy = new List<ChoicePanel>(_choiceList);
        yield return (_fadeInCoroutine = StartCoroutine(FadeChoices(choicesCopy, _choicesFadeInCurve)));
        foreach (var choice in _choiceList)
        {
            choice._choiceButton.enabled = true;
        }
        _choicesScrollingIn = false;
        _storyScreen._choicesUpdating = false;
    }

    /// <summary>
    /// chosenChoiceIndex must be a valid index into _choiceList. The list is emptied before the
    /// fades so new choices can be added while the old panels fade out.
    /// </summary>
    internal IEnumerator ClearChoices(float clearChoicesSeconds, int chosenChoiceIndex)
    {
        if (_choiceList.Count > 0)
        {
            foreach (ChoicePanel choice in _choiceList)
            {
                // Note: This is to prevent the choices still in the layout from changing size during fades and dropping.
                choice._element.ignoreLayout = true;
            }
            var unchosenList = new List<ChoicePanel>(_choiceList);
            unchosenList.RemoveAt(chosenChoiceIndex);
            var chosenList = new List<ChoicePanel>() { _choiceList[chosenChoiceIndex] };
            _choiceList.Clear();
            yield return StartCoroutine(FadeChoices(unchosenList, _unchosenFadeOutCurve));
            yield return StartCoroutine(FadeChoices(chosenList, _chosenFadeOutCurve));
        }
        yield return null;
    }

    /// <summary>
    /// The fade lasts until the curve's last key time, so the curve needs at least one key; each
    /// panel ends at that key's value and is destroyed when the value is about 0.
    /// </summary>
    private IEnumerator FadeChoices(IEnumerable<ChoicePanel> list, AnimationCurve animationCurve)
    {
        float cur = 0;
        while (cur < animationCurve[animationCurve.length - 1].time)
        {
            foreach (var choice in list)
            {
                choice._canvasGroup.alpha = animationCurve.Evaluate(cur);
            }
            cur += Time.deltaTime;
            yield return null;
        }
        yield return null; // Without this extra frame the final alpha was not applied correctly.
        foreach (var choice in list)
        {
            choice._canvasGroup.alpha = animationCurve[animationCurve.length - 1].value;
            if (Mathf.Approximately(choice._canvasGroup.alpha, 0))
            {
                Destroy(choice.gameObject);
            }
        }
    }
}
