// Stand-in for VoxelBusters' Native Plugins (the store review prompt): the store app is not here, so
// AskForReview prints "review requested", at most as often as RateMyAppSettings allow.
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public static class RateMyAppSettings
    {
        public static int ShowFirstPromptAfterMinutes;
        public static int SuccessivePromptAfterLaunches;
        public static int SuccessivePromptAfterMinutes;
    }

    public class RateMyAppSettingsInstance
    {
        public bool IsEnabled = true;
    }

    public class UtilitySettings
    {
        public RateMyAppSettingsInstance RateMyApp = new RateMyAppSettingsInstance();
    }

    public static class NPSettings
    {
        public static UtilitySettings Utility = new UtilitySettings();
    }

    public class RateMyApp
    {
        float? lastPrompt;

        // First after ShowFirstPromptAfterMinutes of play, then after SuccessivePromptAfterMinutes.
        public void AskForReview()
        {
            float now = Time.realtimeSinceStartup;
            if (lastPrompt > now) lastPrompt = null; // the engine was started afresh
            float wait = lastPrompt == null ? RateMyAppSettings.ShowFirstPromptAfterMinutes * 60f : RateMyAppSettings.SuccessivePromptAfterMinutes * 60f;
            if (now - (lastPrompt ?? 0f) < wait || lastPrompt == now) return;
            lastPrompt = now;
            System.Console.WriteLine("review requested");
        }
    }

    public class UtilityBinding
    {
        public RateMyApp RateMyApp = new RateMyApp();
    }

    public static class NPBinding
    {
        public static UtilityBinding Utility = new UtilityBinding();
    }
}
