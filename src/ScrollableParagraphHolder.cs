/*
 * Stacks paragraph panels vertically inside a scrolling holder and animates each new one open.
 * AddParagraph instantiates a panel from the story screen's prefab, collapses it to zero height
 * and starts ExpandHeight, which grows it along mergeSpeedCurve while fading it in and shifting
 * the holder, then hands height back to its ContentSizeFitter. LateUpdate re-stacks all panels and
 * resizes the holder, and SetScrollPosition and ScrollToBottomScaled move the holder's anchored y
 * within the range that layout defines. Paragraphs can also be restored from binary files listed
 * in PlayerPrefs, and BackgroundManager supplies margins, height and the colour used to pick
 * readable text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;


public class ScrollableParagraphHolder : ParagraphHolder
{
    int lastParagraphCount;

    #region Header Variables
    [SerializeField] internal BackgroundManager _backgroundManager;
    #endregion

    #region Movement Variables
    public AnimationCurve mergeSpeedCurve;
    [SerializeField] private float expandPixelsPerSecond = 750.0f;
    [SerializeField] private float _scrollToBottomTime = 0.5f;

    [SerializeField] internal ParagraphPanel currentExpandingPanel;
    public Coroutine currentExpansion;
    #endregion

    #region Fade Text Variables
    internal float previousParagraphTextAlpha = 0.9f;

    #endregion

    #region Headers
    public override void Awake()
    {
        base.Awake();
        _backgroundManager.Awake();
    }
    #endregion

    #region Updates
    /// <summary>
    /// Debug keys: C clears every paragraph, P starts a scroll to the bottom.
    /// </summary>
    void Update()
    {
        
        if (Input.GetKeyDown(KeyCode.C))
        {
            Debug.Log("Manual Clear");
            Clear();
        }
        if (Input.GetKeyDown(KeyCode.P))
        {
            Debug.Log("Scroll To Bottom");
            StartCoroutine(ScrollToBottomScaled());
        }
        
    }

    /// <summary>
    /// Overrides the base without calling it, so layout runs once per frame here, and
    /// lastParagraphCount records the list size after that layout.
    /// </summary>
    protected override void LateUpdate()
    {
        FitParagraphs();
        lastParagraphCount = paragraphList.Count;
    }
    #endregion

    #region Colors
    /// <summary>
    /// Recomputes the shared text colour from the background and pushes it to every existing panel;
    /// new panels pick it up in AddParagraph.
    /// </summary>
    internal void SetContrastingTextColor()
    {
        Color averageBgColor = _backgroundManager.GetAverageColor();
        Color contrastingColor = GetContrastingColor(averageBgColor);
        _storyScreen._textColor = contrastingColor;
        foreach (ParagraphPanel paragraphPanel in paragraphList)
        {
            paragraphPanel.SetTextColor(_storyScreen._textColor, true);
        }
    }

    private Color GetContrastingColor(Color color)
    {
        // Relative luminance with the Rec. 709 weights; backgrounds above 0.4 get black text,
        // others white. E.g. mid grey (0.5, 0.5, 0.5) gives 0.5 and black, pure red gives 0.2126
        // and white.
        double a = 0.2126 * color.r + 0.7152 * color.g + 0.0722 * color.b;
        if (a > 0.4)
        {
            return Color.black;
        }
        else
        {
            return Color.white;
        }
    }
    #endregion

    #region Functions
    internal override void FitParagraphs()
    {
        // Each panel sits below the previous one, overlapping by yOverlap. E.g. heights 100 and
        // 200 with yOverlap 10 place them at 0 and -90, leave height at -280, and size the holder
        // to max(story area height, 290).
        float height = 0f;
        foreach (ParagraphPanel paragraph in paragraphList)
        {
            paragraph._rectTransform.anchoredPosition = new Vector2(0, height);
            height -= paragraph._rectTransform.rect.height - yOverlap;
        }

        // Set Size of Holder Panel
        float storyAreaHeight = _storyScreen.m_storyArea.sizeDelta.y;
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, Mathf.Max(storyAreaHeight, Mathf.Abs(height - yOverlap)));
    }

    /// <summary>
    /// Re-applies the same target every frame for a fixed 0.5 s, so the clamp is recomputed while
    /// the holder's size is still changing.
    /// </summary>
    internal IEnumerator SetScrollPositionCoroutine(float newContentYPos)
    {
        float currentTime = 0.0f;
        float targetTime = 0.5f;
        while (currentTime < targetTime)
        {
            SetScrollPosition(newContentYPos);
            currentTime += Time.deltaTime;
            yield return null;
        }
    }

    internal void SetScrollPosition(float newContentYPos)
    {
        // Allowed y runs from minus the content's excess over the story area up to 0. E.g. holder
        // 1500, story area 1000, yOverlap 0 gives [-500, 0]: 100 becomes 0 and -700 becomes -500.
        float storyPanelHeight = rectTransform.sizeDelta.y - _storyScreen.m_storyArea.sizeDelta.y - yOverlap;
        float farUp = -1f * storyPanelHeight;
        float farDown = 0f;
        if (newContentYPos > farDown)
        {
            newContentYPos = farDown;
        }
        if (newContentYPos < farUp)
        {
            newContentYPos = farUp;
        }
        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, newContentYPos);
    }
    #endregion

    #region Add Paragraph
    internal override ParagraphPanel AddParagraph()
    {
        ParagraphPanel paragraphPanel = Instantiate(_storyScreen.m_paragraphBasePrefab, transform);

        paragraphPanel.SetTextColor(_storyScreen._textColor, false);
        paragraphPanel.Holder = this;
        paragraphList.Add(paragraphPanel);

        // Hands height control from the ContentSizeFitter to ExpandHeight, which starts from zero
        // and restores PreferredSize when done.
        paragraphPanel.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.Unconstrained;
        paragraphPanel._rectTransform.sizeDelta = new Vector2(paragraphPanel._rectTransform.sizeDelta.x, 0);
        currentExpansion = StartCoroutine(ExpandHeight(paragraphPanel));

        Image backgroundImage = paragraphPanel.GetComponent<Image>();
        backgroundImage.enabled = false;
        float xWidth = GetParagraphTargetWidth();
        float xPosition = 0;
        float textScale = 1;
        paragraphPanel._rectTransform.sizeDelta = new Vector2(xWidth, paragraphPanel._rectTransform.rect.y);
        paragraphPanel._rectTransform.localPosition = new Vector2(xPosition, paragraphPanel._rectTransform.localPosition.y);
        paragraphPanel._paragraphTextTransform.localScale = new Vector2(textScale, paragraphPanel._paragraphTextTransform.localScale.y);

        _backgroundManager.IncreaseHeight(2000);

        // While the story screen is loading, the automatic scroll to the bottom is skipped.
        if (!_storyScreen.m_loading)
        {
            StartCoroutine(ScrollToBottomScaled());
        }
        return paragraphPanel;
    }

    internal void LoadCachedParagraphs()
    {
        string fileName = null;
        BinaryFormatter bf = new BinaryFormatter();
        // The key holds paragraph numbers joined by ';'; empty pieces such as one after a trailing
        // ';' are skipped, and numbers without a file on disk are passed over.
        string allNums = PlayerPrefs.GetString(ExtendedStory._savedParaNumsPlayerPrefString);
        string[] nums = allNums.Split(';');

        foreach (string num in nums)
        {
            if (string.IsNullOrEmpty(num))
            {
                continue;
            }
            fileName = Application.persistentDataPath + "/ParagraphInfo_" + num + ".dat";
            if (File.Exists(fileName))
            {
                using (var file = File.Open(fileName, FileMode.Open))
                {
                    ParagraphData data = (ParagraphData)bf.Deserialize(file);
                    // Each restored file becomes a new panel in list order, with its contents
                    // applied by the panel's Load coroutine.
                    ParagraphPanel paragraphPanel = AddParagraph();
                    StartCoroutine(paragraphPanel.Load(data));
                }
            }
        }
    }

    internal static void DeleteCachedParagraphs()
    {
        string fileName = null;
        string allNums = PlayerPrefs.GetString(ExtendedStory._savedParaNumsPlayerPrefString);
        string[] nums = allNums.Split(';');

        foreach (string num in nums)
        {
            if (string.IsNullOrEmpty(num))
            {
                continue;
            }
            fileName = Application.persistentDataPath + "/ParagraphInfo_" + num + ".dat";
            try
            {
                File.Delete(fileName);
            }
            catch (FileNotFoundException)
            {
                throw new FileNotFoundException("Paragraph Cache File Not Found At: " + fileName);

            }
        }
        PlayerPrefs.DeleteKey(ExtendedStory._savedParaNumsPlayerPrefString);
    }



    IEnumerator ExpandHeight(ParagraphPanel paragraphPanel)
    {
        // Waits one frame before measuring the new panel's preferred height.
        yield return null;

        currentExpandingPanel = paragraphPanel;

        paragraphPanel._image.enabled = false;
        float lastHeight = 0;
        double lastDistancePastHeight = 0;
        double distancePastHeightIncrease = 0;
        float heightFraction = 0;
        float newHeight = 0;

        float preferredHeight = LayoutUtility.GetPreferredHeight(paragraphPanel._rectTransform);
        // Ends once the shown height is within 0.1 of the preferred height. A preferred height of
        // 0 skips the loop, and the loop only ends if mergeSpeedCurve evaluates close to 1 at 1.
        while (Mathf.Abs(paragraphPanel._rectTransform.sizeDelta.y - preferredHeight) > 0.1f)
        {
            paragraphPanel.AlignImageHolders();

            float heightIncrease = expandPixelsPerSecond * Time.deltaTime;
            preferredHeight = LayoutUtility.GetPreferredHeight(paragraphPanel._rectTransform);

            // The linear height advances by expandPixelsPerSecond times deltaTime, capped at the
            // preferred height, which is re-read each frame so later content changes move the
            // target.
            newHeight = Mathf.Min(preferredHeight, newHeight + heightIncrease);
            heightFraction = newHeight / preferredHeight;


            float curveValue = mergeSpeedCurve.Evaluate(heightFraction);
            // Duplicate lerp effect for smoothing
            float smoothHeight = newHeight * (curveValue / heightFraction);
            paragraphPanel._rectTransform.sizeDelta = new Vector2(paragraphPanel._rectTransform.sizeDelta.x, smoothHeight);


            heightIncrease = newHeight - lastHeight;
            double distancePastHeight = paragraphPanel._rectTransform.sizeDelta.y - _storyScreen.m_storyArea.sizeDelta.y;
            distancePastHeightIncrease = distancePastHeight - lastDistancePastHeight;
            // Once the panel is taller than the story area, the holder's y is lowered by how much
            // that overflow grew this frame.
            if (distancePastHeight > 0.1f)
            {
                rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, rectTransform.anchoredPosition.y - (float)distancePastHeightIncrease);
            }
            lastDistancePastHeight = distancePastHeight;

            lastHeight = smoothHeight;

            SetAlphaFraction(paragraphPanel, curveValue);

            yield return null;
        }
        // Snaps to the exact final height and full opacity, then lets the ContentSizeFitter track
        // the preferred size again and clears the expansion markers.
        paragraphPanel._rectTransform.sizeDelta = new Vector2(paragraphPanel._rectTransform.sizeDelta.x, preferredHeight);
        SetAlphaFraction(paragraphPanel, 1);
        paragraphPanel.AlignImageHolders();
        paragraphPanel.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        currentExpandingPanel = null;
        currentExpansion = null;
    }

    private void SetAlphaFraction(ParagraphPanel paragraphPanel, float heightFraction)
    {
        paragraphPanel._paragraphText.color = new Color(paragraphPanel._paragraphText.color.r, paragraphPanel._paragraphText.color.g, paragraphPanel._paragraphText.color.b, heightFraction);
        paragraphPanel._image.color = new Color(paragraphPanel._image.color.r, paragraphPanel._image.color.g, paragraphPanel._image.color.b, heightFraction);
        // Text and background alpha follow the value at once, while portraits and the mini image
        // panel only update above 0.05, and portraits only when active.
        if (heightFraction > 0.05f)
        {
            if (paragraphPanel._leftPortraitPanel.isActiveAndEnabled)
            {
                paragraphPanel._leftPortraitPanel._canvasGroup.alpha = heightFraction;
            }
            if (paragraphPanel._rightPortraitPanel.isActiveAndEnabled)
            {
                paragraphPanel._rightPortraitPanel._canvasGroup.alpha = heightFraction;
            }
            if (paragraphPanel._miniImagePanel)
            {
                paragraphPanel._miniImagePanel.SetAlphaFraction(heightFraction);
            }
        }
    }


    internal float GetParagraphTargetWidth()
    {
        // E.g. a holder 1080 wide with a 120 margin gives panels 960.
        float marginWidth = _backgroundManager.GetMarginWidth();
        return rectTransform.rect.width - marginWidth;
    }

    #endregion

    internal void Clear()
    {
        foreach (ParagraphPanel panel in paragraphList)
        {
            Destroy(panel.gameObject);
        }
        paragraphList.Clear();
        // Also ends any running expansion or scroll on this component.
        StopAllCoroutines();
        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, 0);

        // rect.height is still the size set by the last LateUpdate, since layout has not rerun
        // since the panels were removed.
        float storyHeight = rectTransform.rect.height;

        _backgroundManager.IncreaseYPosition(storyHeight);

    }


    /// <summary>
    ///  Lerps scrollrect position back to bottom over _scrollToBottomTime seconds
    /// </summary>
    /// <returns></returns>
    internal IEnumerator ScrollToBottomScaled()
    {
        float currentTime = 0f;
        float startingPosition = rectTransform.anchoredPosition.y;
        while (currentTime < _scrollToBottomTime)
        {
            // E.g. starting at -600 with _scrollToBottomTime 0.5, y is -300 after 0.25 s; time is
            // capped at the duration and the final line sets exactly 0, and a non-positive
            // duration skips straight there.
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, Mathf.Lerp(startingPosition, 0, currentTime / _scrollToBottomTime));
            currentTime = Mathf.Min((currentTime + Time.deltaTime), _scrollToBottomTime);
            yield return null;
        }
        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, 0);
    }
}
