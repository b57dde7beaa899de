/*
 * Shows a story background as three UI images, a center piece and two edge pieces, each paired
 * with a hidden twin used for crossfading. SetImageSet loads a named set from Resources and either
 * swaps the sprites at once or runs CrossfadeBGImage, which fades the twins in over the visible
 * images, then copies their sprites back and hides them again. The coroutine field marks a
 * crossfade in flight and is cleared when it ends. Layout helpers keep all six rect transforms at
 * the same height and vertical offset, and report how wide the edge margins are.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BackgroundManager : MonoBehaviour
{
    [SerializeField] private Image centerImage;
    RectTransform centerImageTransform;
    [SerializeField] private Image centerImageFadeIn;
    RectTransform centerImageFadeInTransform;
    [SerializeField] private Image leftImage;
    RectTransform leftImageTransform;
    [SerializeField] private Image leftImageFadeIn;
    RectTransform leftImageFadeInTransform;
    [SerializeField] private Image rightImage;
    RectTransform rightImageTransform;
    [SerializeField] private Image rightImageFadeIn;
    RectTransform rightImageFadeInTransform;

    /// <summary>
    /// Non-null only while CrossfadeBGImage runs; SetImageSet checks it to decide whether to start
    /// a new fade.
    /// </summary>
    IEnumerator coroutine;
    [SerializeField] float Crossfade_Seconds = 2.5f;

    // public getter for saver.
    public string CurrentBackgroundName { get; private set; }
    [SerializeField] float marginMultiplier = 0.5f;


    public void Awake()
    {
        // Guarded so a second call keeps the cached transforms; the three fade-in images start
        // hidden and are shown only by a crossfade.
        if (!centerImageTransform)
        {
            centerImageTransform = centerImage.GetComponent<RectTransform>();
            centerImageFadeInTransform = centerImageFadeIn.GetComponent<RectTransform>();
            centerImageFadeInTransform.gameObject.SetActive(false);
            leftImageTransform = leftImage.GetComponent<RectTransform>();
            leftImageFadeInTransform = leftImageFadeIn.GetComponent<RectTransform>();
            leftImageFadeInTransform.gameObject.SetActive(false);
            rightImageTransform = rightImage.GetComponent<RectTransform>();
            rightImageFadeInTransform = rightImageFadeIn.GetComponent<RectTransform>();
            rightImageFadeInTransform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Samples one pixel at the texture's middle, preferring the fade-in sprite when one is
    /// assigned; a 1024 by 768 texture is read at (512, 384), and integer division rounds odd sizes
    /// down.
    /// </summary>
    internal Color GetAverageColor()
    {
        var texture = centerImage.sprite.texture;
        if (centerImageFadeIn && centerImageFadeIn.sprite)
        {
            texture = centerImageFadeIn.sprite.texture;
        }

        return texture.GetPixel(texture.width / 2, texture.height / 2);
    }

    /// <summary>
    /// Only the center image grows by value; the edge images and all three twins copy the center's
    /// new height and keep their own widths, so with a center 1000 tall and value 200 all six
    /// become 1200 tall.
    /// </summary>
    internal void IncreaseHeight(float value)
    {
        centerImageTransform.sizeDelta = new Vector2(centerImageTransform.sizeDelta.x, centerImageTransform.sizeDelta.y + value);
        centerImageFadeInTransform.sizeDelta = centerImageTransform.sizeDelta;
        leftImageTransform.sizeDelta = new Vector2(leftImageTransform.sizeDelta.x, centerImageTransform.sizeDelta.y);
        leftImageFadeInTransform.sizeDelta = leftImageTransform.sizeDelta;
        rightImageTransform.sizeDelta = new Vector2(rightImageTransform.sizeDelta.x, centerImageTransform.sizeDelta.y);
        rightImageFadeInTransform.sizeDelta = rightImageTransform.sizeDelta;
    }

    internal void SetImageSet(string imageSetName, bool crossfade)
    {
        // A set named X needs two sprites under Resources, StoryBGs/X_Center and StoryBGs/X_Edge;
        // the edge sprite is shared by left and right.
        var fullPath = "StoryBGs/" + imageSetName;
        CurrentBackgroundName = imageSetName;
        if (crossfade)
        {
            if (coroutine == null)
            {
                coroutine = CrossfadeBGImage(Crossfade_Seconds, fullPath);
                StartCoroutine(coroutine);
            }
            else
            {
                // A fade is already running, so the new sprites only replace the fade-in images
                // and the running fade ends on the newest set.
                try
                {
                    var centerSprite = Resources.Load<Sprite>(fullPath + "_Center");
                    var sideSprite = Resources.Load<Sprite>(fullPath + "_Edge");

                    centerImageFadeIn.sprite = centerSprite;
                    leftImageFadeIn.sprite = sideSprite;
                    rightImageFadeIn.sprite = sideSprite;
                }
                catch (System.NullReferenceException e)
                {
                    Debug.LogError(string.Format("Background Asset Not Found At ({0}).   {1}", fullPath, e.ToString()));
                }
            }
        }
        else
        {
            try
            {
                var centerSprite = Resources.Load<Sprite>(fullPath + "_Center");
                var sideSprite = Resources.Load<Sprite>(fullPath + "_Edge");

                // Setting the same set again leaves the images untouched; only the center sprite
                // is compared.
                if (centerSprite == centerImage.sprite) { return; }

                centerImage.sprite = centerSprite;
                leftImage.sprite = sideSprite;
                rightImage.sprite = sideSprite;
            }
            catch (System.NullReferenceException e)
            {
                Debug.LogError(string.Format("Background Asset ({0}) Not Found At ({1}).   {2}", imageSetName, fullPath, e.ToString()));
            }
        }
    }

    IEnumerator CrossfadeBGImage(float timeToTake, string fullPath)
    {
        float currentTime = 0f;

        try
        {
            var centerSprite = Resources.Load<Sprite>(fullPath + "_Center");
            var sideSprite = Resources.Load<Sprite>(fullPath + "_Edge");

            // Nothing to fade when the set is already shown; the field is cleared so later calls
            // can start a fresh crossfade.
            if (centerImage.sprite == centerSprite) { coroutine = null; yield break; }

            centerImageFadeIn.sprite = centerSprite;
            leftImageFadeIn.sprite = sideSprite;
            rightImageFadeIn.sprite = sideSprite;
        }
        catch (System.NullReferenceException e)
        {
            Debug.LogError(string.Format("Background Asset Not Found At ({0}).   {1}", fullPath, e.ToString()));
        }

        var BGFadeOutImages = new Image[] { centerImage, leftImage, rightImage };
        var BGFadeInImages = new Image[] { centerImageFadeIn, leftImageFadeIn, rightImageFadeIn };

        foreach (var image in BGFadeInImages)
        {
            image.gameObject.SetActive(true);
            image.color = new Color(image.color.r, image.color.g, image.color.b, 0);
        }

        while (currentTime < timeToTake)
        {
            // Both alphas move linearly with elapsed time and sum to 1; with timeToTake 2.5 and
            // currentTime 1.0 the old images sit at 0.6 and the new at 0.4.
            var fadeOutAlpha = Mathf.Lerp(1, 0, (currentTime / timeToTake));
            foreach (var image in BGFadeOutImages)
            {
                image.color = new Color(image.color.r, image.color.g, image.color.b, fadeOutAlpha);
            }

            var fadeInAlpha = Mathf.Lerp(0, 1, (currentTime / timeToTake));
            foreach (var image in BGFadeInImages)
            {
                image.color = new Color(image.color.r, image.color.g, image.color.b, fadeInAlpha);
            }

            currentTime += Time.deltaTime;
            yield return null;
        }

        // The last loop frame can stop short of 0 and 1, so the end state is set here: the visible
        // images take the new sprites at full alpha, and the twins are emptied, made transparent
        // and hidden for the next crossfade.
        for (int i = 0; i < BGFadeInImages.Length; i++)
        {
            BGFadeOutImages[i].sprite = BGFadeInImages[i].sprite;
            BGFadeOutImages[i].color = new Color(BGFadeInImages[i].color.r, BGFadeInImages[i].color.g, BGFadeInImages[i].color.b, 1);
            BGFadeInImages[i].sprite = null;
            BGFadeInImages[i].color = new Color(BGFadeOutImages[i].color.r, BGFadeOutImages[i].color.g, BGFadeOutImages[i].color.b, 0);
            BGFadeInImages[i].gameObject.SetActive(false);
        }

        coroutine = null;
    }

    /// <summary>
    /// Adds marginMultiplier times each edge image's width; with both 300 wide and the default 0.5
    /// the result is 300. Transforms not yet cached by Awake count as zero.
    /// </summary>
    internal float GetMarginWidth()
    {
        var width = 0f;

        if (leftImageTransform)
        {
            width += (leftImageTransform.rect.width * marginMultiplier);
        }
        if (rightImageTransform)
        {
            width += (rightImageTransform.rect.width * marginMultiplier);
        }

        return width;
    }

    /// <summary>
    /// Shifts all six images by the same amount so each twin stays exactly over its visible image.
    /// </summary>
    internal void IncreaseYPosition(float yIncrease)
    {
        centerImageTransform.anchoredPosition = new Vector2(centerImageTransform.anchoredPosition.x, centerImageTransform.anchoredPosition.y + yIncrease);
        centerImageFadeInTransform.anchoredPosition = new Vector2(centerImageFadeInTransform.anchoredPosition.x, centerImageFadeInTransform.anchoredPosition.y + yIncrease);
        leftImageTransform.anchoredPosition = new Vector2(leftImageTransform.anchoredPosition.x, leftImageTransform.anchoredPosition.y + yIncrease);
        leftImageFadeInTransform.anchoredPosition = new Vector2(leftImageFadeInTransform.anchoredPosition.x, leftImageFadeInTransform.anchoredPosition.y + yIncrease);
        rightImageTransform.anchoredPosition = new Vector2(rightImageTransform.anchoredPosition.x, rightImageTransform.anchoredPosition.y + yIncrease);
        rightImageFadeInTransform.anchoredPosition = new Vector2(rightImageFadeInTransform.anchoredPosition.x, rightImageFadeInTransform.anchoredPosition.y + yIncrease);
    }
}
