/*
 * Shows and hides a full-screen image by animating a "_Level" float on the materials of two images
 * over serialized durations, while playing named Animator states. Open and Close each start one
 * fade coroutine, and the shared _isFading flag makes either call return while a fade runs; Open
 * also refuses when _canBeOpened is false. The gallery buttons are disabled during a fade. Fade-in
 * ends by re-enabling the close button and the optional button. Fade-out ends by re-enabling the
 * open button, hiding the gallery and fill images, and destroying this object when a button is
 * assigned.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using UnityEngine.UI;
public class FullImage : MonoBehaviour
{
    public Image fullScreenImage;
    public Image fullScreenBottomImage;
    public Button button;
    public TextMeshProUGUI buttonText;
    public ParagraphPanel paragraphPanel;
    public Swipe galleryOpenButton;
    public Button galleryCloseButton;
    public Image galleryImage;
    public string closeAnimationName;
    public Animator animator;

    [Header("Header")]
    public CanvasGroup headerCanvasGroup;
    public TextMeshProUGUI headerText;

    [Header("18:9 Fill")]
    public Image topFillImage;
    public Image bottomFillImage;

    [Header("Static Variables")]
    [SerializeField]
    private float m_fullImageFadeInSeconds;
    [SerializeField]
    private float m_fullImageFadeOutSeconds;
    private Coroutine _fadeInImageCoroutine;
    private bool _isFading;

    internal bool _canBeOpened = true;

    public void Close()
    {
        // Unity runs a coroutine synchronously up to its first yield, so for a positive duration
        // _isFading is already true when StartCoroutine returns, and a second Close or Open in the
        // same frame is ignored.
        if (_isFading)
        {
            return;
        }
        StartCoroutine(CoroutineFadeOutImage(m_fullImageFadeOutSeconds));
        if (animator)
        {
            animator.Play("UI_FullScreen_Close");
        }

        // Enables the paragraph panel's fullscreen-image button canvas and sets the story screen's
        // choice buttons area to full opacity as soon as closing starts, not when the fade ends.
        if (paragraphPanel)
        {
            if (paragraphPanel._fullscreenImageButton)
            {
                paragraphPanel._fullscreenImageButton._fullScreenImageButtonImage.GetComponent<Canvas>().enabled = true;
            }
            paragraphPanel.Holder._storyScreen.m_choiceButtonsArea.GetComponent<CanvasGroup>().alpha = 1;
        }
    }

    public void Open()
    {
        if (!_canBeOpened)
        {
            return;
        }
        if (_isFading)
        {
            return;
        }
        _fadeInImageCoroutine = StartCoroutine(CoroutineFadeInImage(m_fullImageFadeInSeconds));
        if (animator)
        {
            animator.Play("UI_FullScreen_Open");
        }
    }

    IEnumerator CoroutineFadeInImage(float secondsToTake)
    {
        if (galleryCloseButton)
        {
            galleryCloseButton.enabled = false;
        }
        
        if (galleryOpenButton)
        {
            galleryOpenButton.enabled = false;
        }

        

        if (galleryImage)
        {
            galleryImage.gameObject.SetActive(true);
        }
        if (topFillImage)
        {
            topFillImage.gameObject.SetActive(true);
        }
        if (bottomFillImage)
        {
            bottomFillImage.gameObject.SetActive(true);
        }
        _isFading = true;

        float secondsRemaining = secondsToTake;
        fullScreenImage.enabled = true;
        if (secondsToTake > 0f)
        {
            while (secondsRemaining > 0)
            {
                secondsRemaining -= Time.deltaTime;
                // Falls from 1 toward 0: with 0.5 s and 0.1 s frames perc is 0.8, 0.6, 0.4, 0.2,
                // 0. A zero or negative duration skips the loop and jumps straight to the end
                // state.
                float perc = (secondsRemaining / secondsToTake);
                fullScreenImage.material.SetFloat("_Level", perc);
                fullScreenBottomImage.material.SetFloat("_Level", perc);
                yield return null;
            }
        }

        // Only the top image is set to exactly 0 here; the bottom image keeps the last value the
        // loop wrote.
        fullScreenImage.material.SetFloat("_Level", 0);
        if (button)
        {
            button.enabled = true;
        }
        _isFading = false;
        if (galleryCloseButton)
        {
            galleryCloseButton.enabled = true;
        }
    }

    IEnumerator CoroutineFadeOutImage(float secondsToTake)
    {
        

        if (galleryCloseButton)
        {
            galleryCloseButton.enabled = false;
        }

        if (galleryOpenButton)
        {
            galleryOpenButton.enabled = false;
        }

        _isFading = true;

        float secondsElapsed = 0;

        if (button)
        {
            button.enabled = false;
        }
        if (secondsToTake > 0f)
        {
            while (secondsElapsed < secondsToTake)
            {
                secondsElapsed += Time.deltaTime;
                // Rises from 0 toward 1, mirroring fade-in; e.g. 0.5 s with 0.1 s frames gives
                // 0.2, 0.4, 0.6, 0.8, 1.
                float perc = (secondsElapsed / secondsToTake);
                fullScreenImage.material.SetFloat("_Level", perc);
                fullScreenBottomImage.material.SetFloat("_Level", perc);
                yield return null;
            }
        }

        fullScreenImage.material.SetFloat("_Level", 1);
        fullScreenImage.enabled = false;

        // Destroy is deferred to the end of the frame, so the remaining steps below still run
        // before the object goes away.
        if (button)
        {
            Destroy(gameObject);
        }
        _isFading = false;

        if (galleryOpenButton)
        {
            galleryOpenButton.enabled = true;
        }

        if (topFillImage)
        {
            topFillImage.gameObject.SetActive(false);
        }
        if (bottomFillImage)
        {
            bottomFillImage.gameObject.SetActive(false);
        }

        if (galleryImage)
        {
            galleryImage.gameObject.SetActive(false);
        }
    }

}
