/*
 * Copies the hidden inspector thresholds into the rate-my-app plugin settings at Start, then each
 * frame asks for a store review while the plugin feature is enabled, the story has reached the set
 * chapter number and the story screen requests a review.
 */
using UnityEngine;
using VoxelBusters.NativePlugins;

namespace Rating
{
    public class RatingPopup : MonoBehaviour
    {
        [HideInInspector]
        public int RatingPrompt_EndOfChapterNum;
        [HideInInspector]
        public int RatingPrompt_FirstPromptAfterMinutes;
        [HideInInspector]
        public int RatingPrompt_SuccessivePromptyAfterLaunches;
        [HideInInspector]
        public int RatingPrompt_SuccessivePromptyAfterMinutes;
        public static RatingPopup Instance;

        public void Awake()
        {
            Instance = this;
        }
        public void Start()
        {
            RateMyAppSettings.ShowFirstPromptAfterMinutes = RatingPrompt_FirstPromptAfterMinutes;
            RateMyAppSettings.SuccessivePromptAfterLaunches = RatingPrompt_SuccessivePromptyAfterLaunches;
            RateMyAppSettings.SuccessivePromptAfterMinutes = RatingPrompt_SuccessivePromptyAfterMinutes;
        }
        void Update()
        {
            // Checked every frame, so the review is asked for on each frame that all three
            // conditions hold.
            RequestStoreReview();
        }
        void RequestStoreReview()
        {
            // Needs StoryScreen.Instance to exist; without one the check throws
            // NullReferenceException.
            if (NPSettings.Utility.RateMyApp.IsEnabled && StoryScreen.Instance.Story.ChapterNum >= RatingPrompt_EndOfChapterNum && StoryScreen.Instance.triggerReviewRequest)
            {
                NPBinding.Utility.RateMyApp.AskForReview();
            }
        }
    }
}
