/*
 * Drives the game end to end through the console player, one scenario per test. Each test calls
 * Play.Start on a fresh data folder, or on Play.Data again to act as a relaunch that keeps the
 * saved PlayerPrefs, and then sends text commands (click, wait, show, swipe, tap, drag, key,
 * link). It checks the printed screen, PlayerPrefs keys, fields of components found with
 * Play.Find, and the text in Play.Errors. Play.Start gives Play.Errors a new writer, so error
 * checks only see what was logged since the last start. Multi-line expectations strip "\r" first,
 * so the "\n" joins match whatever line ending is printed.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One test for each thing the game does, through the player's scenes and the game's code.
public class PlayerTests
{
    [Fact]
    public void StartUpMakesTheManagersShowsTheLogosThenTheTitle()
    {
        // Start(false) skips the 2.5 s wait, so the first frame still shows the engine logo, and
        // two steps of 1.2 s move on to the studio logo and then the title.
        var splash = Play.Start(false) + Play.Run("show");
        Assert.Contains("(image: Engine Logo)", splash);
        // Kept from the splash so the last assert can check that the title scene still holds this
        // same SoundManager and not a new one.
        var sound = SoundManager.Instance;
        Assert.Contains("(image: Studio Logo)", Play.Run("wait 1.2", "show"));
        Assert.Contains("== Scene_Title ==", Play.Run("wait 1.2", "show"));
        Assert.True(sound && sound == SoundManager.Instance && PauseManager.Instance && GlossaryManager.Instance);
    }

    [Fact]
    public void TitleOffersBeginThenContinueAndChaptersOnceSaved()
    {
        var title = Play.Start() + Play.Run("show");
        Assert.Contains("[Begin]", title);
        Assert.Contains("[Chapters] (disabled)", title);
        // The version is checked twice: as printed on the title and as saved under "Version
        // Number".
        Assert.Contains("1.0.0", title);
        Assert.Equal("1.0.0", PlayerPrefs.GetString("Version Number"));
        // Beginning and going home through Options saves progress, after which the title is
        // expected to offer Continue and enable Chapters.
        Play.Story("Begin", "Continue");
        Play.Run("click Options", "click Home", "wait 1");
        title = Play.Run("show");
        Assert.Contains("[Continue]", title);
        Assert.DoesNotContain("[Chapters] (disabled)", title);
    }

    [Fact]
    public void PlayShowsParagraphsDialogueAndChoicesAndSavesEachStep()
    {
        Play.Start();
        Play.ToFirstChoice();
        // Read at the first choice, so the NotEqual below shows that making the choice writes a
        // new ContinueSave.
        var save = PlayerPrefs.GetString("ContinueSave");
        var story = Play.Run("show");
        Assert.Contains("MAIA\n(image: Maia)\n\"We should go in before dark.\"", story.Replace("\r", ""));
        Assert.Contains("[Walk in together]\n[Roll for the path]", story.Replace("\r", ""));
        // paragraphList counts from 0, so this is the third paragraph. It is Maia's line, which
        // the restore test prints after the chapter title and the forest gate text.
        var left = Play.Find<StoryScreen>()._paragraphHolder.paragraphList[2];
        Assert.True(left._isDialogue && left._leftPortraitPanel.gameObject.activeSelf);
        Play.Story("Walk in together");
        Assert.NotEqual(save, PlayerPrefs.GetString("ContinueSave"));
        Assert.Contains("A thorn bush scratches you.", Play.Run("show"));
        // The expected text stops partway through the line, so only the start of this later
        // dialogue is pinned down.
        Assert.Contains("\"Listen: every step from here", Play.Story("Continue", "Continue", "Continue") + Play.Run("show"));
    }

    [Fact]
    public void StoryTagsSaveChaptersShowImagesPlaySoundsAndEndChapters()
    {
        Play.Start();
        var opened = Play.Story("Begin", "Continue") + Play.Run("show");
        Assert.Contains("Chapter 1\n[Close Image]\n(image: Chapter 1 Forest 1 Top)", opened.Replace("\r", ""));
        Assert.Equal("Chapter 1", PlayerPrefs.GetString("ChapterSaveKeys"));
        Play.Story("Close Image", "Continue", "Continue", "Walk in together");
        // The thorn sound is the clip left on the story SFX source after the choice, not something
        // read from the output.
        Assert.Equal("Thorn", SoundManager.Instance.GetStorySFXAudioSource().clip.name);
        var chapterEnd = Play.Story("Continue", "Continue", "Continue", "Continue") + Play.Run("show");
        Assert.Contains("(image: Lantern)", chapterEnd);
        Assert.Contains("[Next Chapter]", chapterEnd);
        var next = Play.Story("Next Chapter", "Continue") + Play.Run("show");
        // The paragraph from the end of chapter 1 must be cleared once chapter 2 begins.
        Assert.DoesNotContain("The first night falls.", next);
        Assert.Equal("Chapter 1,Chapter 2", PlayerPrefs.GetString("ChapterSaveKeys"));
    }

    [Fact]
    public void AParagraphsImageButtonOpensItsFullImageAgain()
    {
        Play.Start();
        Play.Story("Begin", "Continue", "Close Image");
        // The choices' CanvasGroup is expected to be hidden (alpha 0) while the full image is open
        // and shown again (alpha 1) once it closes.
        var choices = Play.Find<ChoicesParagraphHolder>().GetComponent<CanvasGroup>();
        var open = Play.Run("click View Image", "wait 1", "show");
        Assert.Contains("[Close Image]\n(image: Chapter 1 Forest 1 Top)", open.Replace("\r", ""));
        Assert.DoesNotContain("(image: Button)", open);
        Assert.Equal(0, choices.alpha);
        var closed = Play.Run("click Close Image", "wait 1", "show");
        Assert.DoesNotContain("[Close Image]", closed);
        Assert.Contains("[View Image Tap to open]\n(image: Button)", closed.Replace("\r", ""));
        Assert.Equal(1, choices.alpha);
    }

    [Fact]
    public void TheChosenChoiceIsTheOneLeftFadingLast()
    {
        Play.Start();
        Play.ToFirstChoice();
        // Half a second after the click, the two choices that were not taken are already gone and
        // the chosen one is still on screen.
        var fading = Play.Run("click Walk in together", "wait 0.5", "show");
        Assert.Contains("[Walk in together]", fading);
        Assert.DoesNotContain("[Roll for the path]", fading);
        Assert.DoesNotContain("[Look around first]", fading);
    }

    [Fact]
    public void StoryVariablesDriveTheHudBackgroundMusicAndUnlocks()
    {
        Play.Start();
        Play.ToFirstChoice();
        // Index 0 of the SoundManager's AudioSources is the one treated as the music source here
        // and in the music test.
        Assert.Equal("Theme", SoundManager.Instance.GetComponentsInChildren<AudioSource>()[0].clip.name);
        var hit = Play.Story("Walk in together");
        // The Vibration stub prints this line, so losing health on the thorn choice is seen as a
        // vibration of 0.15 s.
        Assert.Contains("vibrate 0.15 s", hit);
        Assert.Contains("Health\n2\nof\n3", Play.Run("show").Replace("\r", ""));
        Assert.Contains("Chapter 1 Forest", PlayerPrefs.GetString("FullImages"));
        // Skip(1) leaves out "Walk in together", which was already clicked above.
        Play.Story(Play.ChapterOneEnd.Skip(1).ToArray());
        Play.Story("Next Chapter", "Continue");
        // The three-second wait lets the chapter 2 background change finish before its name and
        // image are checked.
        Play.Run("wait 3");
        var screen = Play.Find<StoryScreen>();
        Assert.Equal("Cave", screen._paragraphHolder._backgroundManager.CurrentBackgroundName);
        Assert.Contains("(image: Cave_Center)", Play.Run("show"));
        Assert.Equal(1f, screen._textColor.r);
    }

    [Fact]
    public void RandomValuesFollowTheChoiceHistoryAndReplayTheSame()
    {
        Play.Start();
        Play.ToFirstChoice();
        // The roll is expected to depend on the choice history. Replaying the same history after
        // going home gives 2 again, and a different history gives 6.
        Assert.Contains("\"The path stone shows 2.\"", Play.Story("Roll for the path") + Play.Run("show"));
        // Choices gains one digit per choice: four 1s before the first real choice, then 2 for the
        // second option, Roll for the path. After a reset, taking Look around first (3) and then
        // rolling (2) gives 111132.
        Assert.Equal("11112", PlayerPrefs.GetString("Choices"));
        Play.Run("click Options", "click Home", "wait 1");
        Assert.Contains("\"The path stone shows 2.\"", Play.Story("Continue") + Play.Run("show"));
        Play.Run("click Options", "click Reset Story", "click Close", "wait 1");
        Play.Story("Continue", "Close Image", "Continue", "Continue", "Look around first");
        Assert.Contains("\"The path stone shows 6.\"", Play.Story("Roll for the path") + Play.Run("show"));
        Assert.Equal("111132", PlayerPrefs.GetString("Choices"));
    }

    [Fact]
    public void UndoTakesTheStoryBackOneStep()
    {
        Play.Start();
        Play.ToFirstChoice();
        Play.Story("Walk in together");
        Assert.Contains("A thorn bush scratches you.", Play.Run("show"));
        // Undo removes the last step. The thorn paragraph goes, the first choice comes back,
        // Choices drops its last digit back to 1111, and no ContinueMode key is left.
        var undone = Play.Run("click Undo", "wait 1", "show");
        Assert.DoesNotContain("A thorn bush scratches you.", undone);
        Assert.Contains("\"I will keep watch.\"\nKAHA\n(image: Kaha)\n[Walk in together]", undone.Replace("\r", ""));
        Assert.Equal("1111", PlayerPrefs.GetString("Choices"));
        Assert.False(PlayerPrefs.HasKey("ContinueMode"));
    }

    [Fact]
    public void ContinueRestoresTheCachedParagraphs()
    {
        Play.Start();
        Play.Story("Begin");
        // Starting again on Play.Data acts as a relaunch, so the saved progress from Begin is
        // still there to Continue.
        Play.Start(true, Play.Data);
        Assert.Contains("The forest gate stands open.", Play.Story("Continue", "Continue") + Play.Run("show"));
        Play.Story("Close Image", "Continue", "Continue");
        // The cached paragraphs are saved as semicolon-separated numbers, four of them by this
        // point.
        Assert.Equal("0;1;2;3", PlayerPrefs.GetString("SavedParagraphs"));
        Play.Start(true, Play.Data);
        var restored = Play.Story("Continue") + Play.Run("show");
        Assert.Contains("Chapter 1\nThe forest gate stands open.\nMAIA\n(image: Maia)\n\"We should go in before dark.\"", restored.Replace("\r", ""));
        Assert.Contains("\"I will keep watch.\"\nKAHA\n(image: Kaha)\n[Walk in together]", restored.Replace("\r", ""));
        // The restore path logs "Load Cached" to the error stream, which shows the paragraphs came
        // from the cache and were not replayed.
        Assert.Contains("Load Cached", Play.Errors.ToString());
        Play.Story("Roll for the path");
        Play.Run("click Options", "click Home", "wait 1");
        Play.Story("Continue");
        // A relaunch after the roll and a return home is expected to continue with the vibration
        // from the next step.
        Play.Start(true, Play.Data);
        Assert.Contains("vibrate 0.15 s", Play.Story("Continue", "Continue"));
    }

    [Fact]
    public void AStoryRebuiltAcrossAChapterCachesNoParagraphItClearedAway()
    {
        Play.Start();
        Play.ToChapterTwo();
        Play.Run("click Options", "click Home", "wait 1");
        Play.Story("Continue");
        Play.Start(true, Play.Data);
        var restored = Play.Story("Continue") + Play.Run("show");
        // The chapter 1 paragraph that chapter 2 cleared must not come back when the cache is
        // restored after a relaunch.
        Assert.DoesNotContain("The first night falls.", restored);
        Assert.Contains("Chapter 2\nThe cave is cold.", restored.Replace("\r", ""));
    }

    /// <summary>
    /// Plays from the title through chapter 2's choice to the end of the story.
    /// </summary>
    static void ToEnd()
    {
        Play.ToChapterTwo();
        Play.Story("Wait in the dark", "Next Chapter", "Continue", "Continue");
    }

    [Fact]
    public void TheEndReturnsToTitleWithRestart()
    {
        Play.Start();
        ToEnd();
        Assert.Contains("[Back to Title...]", Play.Run("show"));
        Assert.Contains("[Restart]", Play.Story("Back to Title...") + Play.Run("show"));
        // Reaching the end is expected to leave an EndOfGameSave and remove the ContinueSave.
        Assert.True(PlayerPrefs.HasKey("EndOfGameSave"));
        Assert.False(PlayerPrefs.HasKey("ContinueSave"));
    }

    [Fact]
    public void ChapterSelectUnlocksSavedChaptersAndOpensThem()
    {
        Play.Start();
        Play.ToChapterSelect();
        var select = Play.Run("show");
        // Only chapter 1 has been saved, so chapters 2 and 3 are listed as disabled, while the
        // debug "> Unlock" buttons are shown for chapters 1 and 2.
        Assert.Contains("[Chapter 1]\n[Chapter 1 > Unlock]\n[Chapter 2] (disabled)\n[Chapter 2 > Unlock]\n[Chapter 3] (disabled)", select.Replace("\r", ""));
        Play.Run("click Chapter 1", "wait 1");
        var opened = Play.Run("show").Replace("\r", "");
        Assert.Contains("== Story Mode ==", opened);
        Assert.Contains("The forest gate stands open.\n[View Image Tap to open]", opened);
        // Opening a chapter from the select screen records which save key the story scene should
        // load.
        Assert.Equal("ChapterSave:Chapter 1", PlayerPrefs.GetString("ProgressKeyToLoad"));
    }

    [Fact]
    public void UnlockAllChaptersPlaysTheStoryThroughAndUnlocksEveryChapter()
    {
        Play.Start();
        Play.ToChapterSelect();
        Assert.Equal("Chapter 1,Chapter 2,Chapter 3", PlayerPrefs.GetString("ChapterNames"));
        // Unlocking everything enables all three chapters and leaves the same EndOfGameSave that
        // finishing the story does.
        var unlocked = Play.Run("click Unlock All Chapters", "show");
        Assert.Contains("[Chapter 1]\n[Chapter 1 > Unlock]\n[Chapter 2]\n[Chapter 2 > Unlock]\n[Chapter 3]\n", unlocked.Replace("\r", ""));
        Assert.True(PlayerPrefs.HasKey("EndOfGameSave"));
    }

    [Fact]
    public void AChaptersDebugButtonOpensTheStoryAtThatChapter()
    {
        Play.Start();
        Play.ToChapterSelect();
        Play.Run("click Chapter 2 > Unlock", "wait 1");
        var story = Play.Run("show");
        Assert.Contains("== Story Mode ==", story);
        // The debug button opens chapter 2 at its heading, and one Continue reaches its first
        // paragraph.
        Assert.Contains("Chapter 2\n[Continue]", story.Replace("\r", ""));
        Assert.Contains("The cave is cold.", Play.Story("Continue") + Play.Run("show"));
    }

    [Fact]
    public void GalleryPagesSwipesAndOpensFullImages()
    {
        Play.Start();
        // Before any save, the gallery's only page is the read-further page, showing 39 remaining.
        Assert.Contains("(image: Read Further 1 Top)\n<align=center>39 Remaining\nRead further to unlock more.", Play.Run("click Gallery", "wait 1", "show").Replace("\r", ""));
        Play.Run("click Back", "wait 1");
        Play.Story("Begin", "Continue");
        Play.Run("click Options", "click Home", "wait 1", "click Gallery", "wait 1");
        // After Begin unlocks one image, the page counter reads 1/39 and the read-further page
        // shows one fewer remaining.
        Assert.Contains("The Forest Gate\n1/39", Play.Run("show").Replace("\r", ""));
        Assert.Contains("38 Remaining", Play.Run("swipe left", "show"));
        Assert.Contains("1/39", Play.Run("swipe right", "show"));
        var open = Play.Run("tap", "wait 1", "show");
        // The full image is shown as a top half and a bottom half.
        Assert.Contains("[Close Image]\n(image: Chapter 1 Forest 1 Top)\n(image: Chapter 1 Forest 2 Bottom)", open.Replace("\r", ""));
        Assert.DoesNotContain("[Close Image]", Play.Run("click Close Image", "wait 1", "show"));
        // With the first read-further image set to null, swiping there and back must still work
        // and must log no exception.
        Play.Find<Gallery>().m_readFurtherImage[0] = null;
        Assert.Contains("1/39", Play.Run("swipe left", "swipe right", "show"));
        Assert.DoesNotContain("Exception: ", Play.Errors.ToString());
    }

    [Fact]
    public void CharacterGalleryShowsLockedSilhouettes()
    {
        Play.Start();
        Play.ToFirstChoice();
        Play.Run("click Options", "click Home", "wait 1", "click Characters", "wait 1");
        Assert.Contains("Maia\nA healer who walks the forest paths.", Play.Run("show").Replace("\r", ""));
        var gallery = Play.Find<CharacterGallery>();
        // Two swipes left reach a locked character, which is expected to be black and use the
        // Silhouette material.
        Assert.Contains("LOCKED\nRead further to unlock.", Play.Run("swipe left", "swipe left", "show").Replace("\r", ""));
        Assert.Equal(Color.black.r, gallery.m_portrait.color.r);
        Assert.Equal("Silhouette", gallery.m_portrait.material.name);
        // Three swipes right, after the two left, end one page right of the first page, where
        // Ariana is expected.
        Assert.Contains("(image: Ariana)", Play.Run("swipe right", "swipe right", "swipe right", "show"));
    }

    [Fact]
    public void GlossaryOpensWithItsTermsAndCloses()
    {
        Play.Start();
        var open = Play.Run("click Glossary", "show");
        Assert.Contains("<b>Lantern</b>\nA lamp that keeps the dark away.", open.Replace("\r", ""));
        // The glossary builds one panel for each of its six terms, keyed by term name.
        Assert.Equal(6, GlossaryManager.Instance._glossaryTextLoader._termTextPanelMap.Count);
        Assert.DoesNotContain("Lantern", Play.Run("click Close", "show"));
    }

    [Fact]
    public void StoryLinksOpenGlossaryPopupsAndAddresses()
    {
        Play.Start();
        Play.ToChapterTwo();
        var popup = Play.Run("link Glossary=Lantern", "show").Replace("\r", "");
        Assert.Contains("<b>Lantern</b>\nA lamp that keeps the dark away.\n[Close]", popup);
        // A second glossary link replaces the open popup and does not stack a new one on top of
        // it.
        var replaced = Play.Run("link Glossary=Cave", "show");
        Assert.Contains("<b>Cave</b>", replaced);
        Assert.DoesNotContain("<b>Lantern</b>", replaced);
        Assert.DoesNotContain("<b>Cave</b>", Play.Run("click Close", "show"));
        Assert.Contains("open url: http://example.org", Play.Run("link URL=example.org"));
        var paragraph = Play.Find<HandleTextLink>();
        // An unknown link type throws ArgumentException with this exact message, and a URL value
        // holding a second "=" throws InvalidOperationException.
        Assert.Equal("Text Link Type Not Defined: Map", Assert.Throws<System.ArgumentException>(() => paragraph.HandleLink("Map=north")).Message);
        Assert.Throws<System.InvalidOperationException>(() => paragraph.HandleLink("URL=a=b"));
    }

    [Fact]
    public void OptionsPauseChangeFontsAndSoundsResetAndGoHome()
    {
        Play.Start();
        Play.Story("Begin", "Continue", "Close Image");
        Play.Run("click Options");
        // Opening Options is expected to disable the StoryScreen, and closing it enables the
        // screen again.
        Assert.False(Play.Find<StoryScreen>().enabled);
        Play.Run("click Large", "click Accessibility Font", "click Music Sound");
        var paragraph = Play.Find<StoryScreen>()._paragraphHolder.paragraphList[1];
        // The Large setting gives a font size of 70 on a paragraph that already existed, so
        // changes apply to text already on screen.
        Assert.Equal(70, paragraph._paragraphText.fontSize);
        Assert.Equal("Accessibility Font", paragraph._paragraphText.font.name);
        Assert.False(SoundManager.Instance.GetSoundState(SoundManager.SoundType.Music));
        Play.Run("click Close");
        Assert.True(Play.Find<StoryScreen>().enabled);
        Play.Run("click Options", "click Reset Story", "click Close", "wait 1");
        // Reset Story from inside the story returns to the chapter heading.
        Assert.Contains("Chapter 1\n[Continue]", Play.Run("show").Replace("\r", ""));
        Play.Story("Continue");
        Assert.Contains("== Scene_Home ==", Play.Run("click Options", "click Home", "wait 1", "show"));
        // This Reset Story runs from the Home scene, so the next Continue must start chapter 1
        // fresh, without the paragraph read before.
        Play.Run("click Options", "click Reset Story", "click Close");
        var fresh = Play.Story("Continue") + Play.Run("show");
        Assert.Contains("Chapter 1\n[Continue]", fresh.Replace("\r", ""));
        Assert.DoesNotContain("The forest gate stands open.", fresh);
    }

    [Fact]
    public void AudioControlsPlayPauseAndReplayLongSounds()
    {
        Play.Start();
        Play.ToChapterTwo();
        // The time fields and the Replay button are checked as printed, before and after Replay.
        Assert.Contains("0\n04\n[Replay]", Play.Run("show").Replace("\r", ""));
        var source = SoundManager.Instance.GetStorySFXAudioSource();
        Assert.True(source.isPlaying);
        // After two clicks of Play/Pause the source is expected to be stopped.
        Play.Run("click Play/Pause", "click Play/Pause");
        Assert.False(source.isPlaying);
        Play.Run("click Replay", "wait 1");
        // Replay restarts the sound, so after one second it is playing and its time is still under
        // 1.5 s.
        Assert.True(source.isPlaying && source.time < 1.5f);
        Assert.Contains("0\n01\n0\n04", Play.Run("show").Replace("\r", ""));
    }

    [Fact]
    public void DraggingScrollsTheStoryWithInertiaWithinItsBounds()
    {
        Play.Start();
        Play.ToFirstChoice();
        Play.Story(Play.ChapterOneEnd);
        var holder = Play.Find<ScrollableParagraphHolder>();
        Play.Run("drag -300");
        // Dragging by -300 moves the content down, to a negative y. The wait then checks that
        // inertia keeps it moving the same way.
        var dragged = holder.rectTransform.anchoredPosition.y;
        Assert.True(dragged < 0);
        Play.Run("wait 0.5");
        Assert.True(holder.rectTransform.anchoredPosition.y <= dragged);
        // The farthest the content can move is minus the amount by which it is taller than the
        // story area. Huge drags either way must stop at this value or at 0, checked to one
        // decimal place.
        float farUp = -(holder.rectTransform.sizeDelta.y - Play.Find<StoryScreen>().m_storyArea.sizeDelta.y);
        Play.Run("drag -50000", "wait 1");
        Assert.Equal(farUp, holder.rectTransform.anchoredPosition.y, 1);
        Play.Run("drag 50000", "wait 1");
        Assert.Equal(0, holder.rectTransform.anchoredPosition.y, 1);
    }

    [Fact]
    public void ScenesChangeAndBackReturnsAndUnknownScenesAreRefused()
    {
        Play.Start();
        Assert.Contains("== Scene_Gallery ==", Play.Run("click Gallery", "wait 1", "show"));
        Assert.Contains("== Scene_Title ==", Play.Run("click Back", "wait 1", "show"));
        // A scene name that is not known leaves the title in place and logs this error.
        SceneTracker.ChangeScene("Scene_Nowhere");
        Assert.Contains("== Scene_Title ==", Play.Run("wait 1", "show"));
        Assert.Contains("Error: Scene 'Scene_Nowhere' couldn't be loaded", Play.Errors.ToString());
        Assert.Contains("== Scene_Home ==", Play.Run("click Glossary", "click Home", "wait 1", "show"));
        // Leaving through Home must close the glossary that was opened on top of it.
        Assert.DoesNotContain("Glossary\n", Play.Run("show").Replace("\r", ""));
    }

    [Fact]
    public void ScenesPlayTheirMusicAndButtonsTheirSound()
    {
        Assert.Contains("play Menu", Play.Start());
        Assert.Contains("play Click", Play.Run("click Website"));
        Assert.Contains("play Theme", Play.Story("Begin", "Continue"));
        var music = SoundManager.Instance.GetComponentsInChildren<AudioSource>()[0];
        // fadeMusic is a private field set through Engine.Set. The music volume is then set to
        // 0.5, so the test can check that a scene change with music muted keeps that volume.
        Engine.Set(SoundManager.Instance, "fadeMusic", true);
        music.volume = 0.5f;
        var muted = Play.Run("click Options", "click Music Sound", "click Home", "wait 3");
        // With music muted, Home swaps in the Menu clip without printing "play Menu", and the
        // volume stays at 0.5 after the wait.
        Assert.DoesNotContain("play Menu", muted);
        Assert.Equal("Menu", music.clip.name);
        Assert.Equal(0.5f, music.volume, 3);
        // Clearing the button's clip makes clicking it log a warning instead of playing a sound.
        Engine.Set(Play.Find<ButtonSound>(), "_soundClip", null);
        Play.Run("click Continue");
        Assert.Contains("Warning: Button Story Has No Sound Clip But Is Trying To Play Sound", Play.Errors.ToString());
    }

    [Fact]
    public void ReviewIsRequestedAfterTheSetChapterEndsOnly()
    {
        Play.Start();
        Play.ToFirstChoice();
        Assert.DoesNotContain("review requested", Play.Story(Play.ChapterOneEnd));
        var requested = Play.Story("Next Chapter", "Continue", "Wait in the dark");
        // Split leaves one more piece than there are matches, so this checks that exactly one
        // review request follows chapter 2's ending.
        Assert.Equal(1, requested.Split("review requested").Length - 1);
    }

    [Fact]
    public void StoreAndWebsiteButtonsOpenTheirAddresses()
    {
        Play.Start();
        Assert.Contains("open url: market://details?id=com.example.storygame", Play.Run("click Rate"));
        Assert.Contains("open url: https://example.org", Play.Run("click Website"));
    }

    [Fact]
    public void DebugToolsAutoChooseSkipStepClearAndUnlock()
    {
        Play.Start();
        // Play.Errors is appended to the output so the logged notch height can be matched as well.
        Assert.Contains("Notch Height: 0", Play.Story("Begin", "Continue", "Close Image") + Play.Errors);
        Play.Run("click Auto", "wait 6", "click Auto");
        Assert.Contains("[Walk in together]", Play.Run("show"));
        // Key S is expected to set the time scale to 0 and key N to set it back to 1. After a 0.1
        // s wait, S leaves it at 1.
        Play.Run("key S");
        Assert.Equal(0f, Time.timeScale);
        Play.Run("key N");
        Assert.Equal(1f, Time.timeScale);
        Play.Run("wait 0.1", "key S");
        Assert.Equal(1f, Time.timeScale);
        var holder = Play.Find<ScrollableParagraphHolder>();
        // Key P brings a dragged story back to y 0, and key C clears every paragraph from the
        // holder.
        Play.Run("drag -100", "key P", "wait 1");
        Assert.Equal(0, holder.rectTransform.anchoredPosition.y);
        Play.Run("key C");
        Assert.Empty(holder.paragraphList);
        Play.Run("click Skip Chapter", "wait 1");
        Assert.Contains("[Begin Chapter]", Play.Run("show"));
        Play.Story("Begin Chapter");
        var skipped = Play.Run("show").Replace("\r", "");
        // Skipping a chapter is expected to set Mana to 20 and open chapter 2, which Continue
        // keeps after a trip home.
        Assert.Contains("Mana\n20", skipped);
        Assert.Contains("The cave is cold.", skipped);
        Play.Run("click Options", "click Home", "wait 1");
        Assert.Contains("The cave is cold.", Play.Story("Continue") + Play.Run("show"));
        Play.Run("click Options", "click Home", "wait 1", "click Chapters", "wait 1", "click Unlock Gallery");
        Assert.StartsWith("Whiro,Hura,Maia", PlayerPrefs.GetString("Characters"));
        // Only errors logged after this point are checked, so earlier expected warnings do not
        // fail the test.
        int logged = Play.Errors.ToString().Length;
        // Thirty-nine swipes through the unlocked gallery must show page 38/39 and a read-further
        // page with 1 remaining.
        var images = Play.Run("click Back", "wait 1", "click Gallery", "wait 1") + string.Concat(Enumerable.Range(0, 39).Select(_ => Play.Run("swipe left", "show")));
        Assert.Contains("38/39", images);
        Assert.Contains("1 Remaining", images);
        var characters = Play.Run("click Back", "wait 1", "click Characters", "wait 1") + string.Concat(Enumerable.Range(0, 16).Select(_ => Play.Run("swipe left", "show")));
        Assert.Contains("Ariana", characters);
        Assert.DoesNotContain("Error: ", Play.Errors.ToString().Substring(logged));
        Assert.DoesNotContain("Exception: ", Play.Errors.ToString().Substring(logged));
    }

    [Fact]
    public void OffscreenGlossaryTermsFarAboveTheScreenAreRemoved()
    {
        Play.Start();
        Play.Run("click Glossary");
        var content = GlossaryManager.Instance._glossaryTextLoader._termTextPanelMap["Lantern"].transform.parent;
        // The content is moved up by 1920 plus four panel heights, less one. After a wait, two of
        // the six panels are expected to be removed, leaving Stone third.
        Assert.Equal(6, content.childCount);
        ((RectTransform)content).anchoredPosition = new Vector2(0, 1920 + 4 * content.GetChild(0).GetComponent<RectTransform>().sizeDelta.y - 1);
        Play.Run("wait 1");
        Assert.Equal(4, content.childCount);
        Assert.Equal("Stone", content.GetChild(2).name);
    }

    [Fact]
    public void DiagonalLayoutPlacesTheLogosDiagonally()
    {
        Play.Start();
        var logos = Play.Find<DiagonalLayout>().transform;
        var first = ((RectTransform)logos.GetChild(0)).anchoredPosition;
        var second = ((RectTransform)logos.GetChild(1)).anchoredPosition;
        // The second logo sits 100 right of and 50 below the first, and the first is at x 300.
        Assert.Equal(new Vector2(100, -50), second - first);
        Assert.Equal(250 + 50, first.x, 1);
    }
}
