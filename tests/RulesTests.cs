/*
 * Checks, without a scene, the game's chapter and progress saving, list and tag helpers, median,
 * timer text and gallery name index. Tests that touch saved preferences or resource files first
 * call Fresh, which points Engine at a new random temp folder so no test sees another's data.
 * Parallel runs are turned off so that no two tests use that shared Engine state at once.
 */
using System.IO;
using System.Linq;
using Ink.Runtime;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game's own rules that need no scene, through the game's code on the stand-ins.
public class RulesTests
{
    /// <summary>
    /// Returns the new data folder, so a test can write resource files under its Resources
    /// subfolder.
    /// </summary>
    static string Fresh()
    {
        var data = Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
        Engine.Reset(data, Path.Combine(data, "Resources"));
        return data;
    }

    /// <summary>
    /// Each Continue yields one chapter-tagged line, and Gold is set to 5 between them, so after
    /// two Continues Gold is 5 and the story is at its end.
    /// </summary>
    const string Chapters = @"{ ""content"": [
        { ""text"": ""Chapter 1"", ""tags"": [""chapter""] },
        { ""set"": { ""Gold"": 5 } },
        { ""text"": ""Chapter 2"", ""tags"": [""chapter""] },
        { ""end"": true } ] }";

    [Fact]
    public void ChapterSavesListEachChapterOnceAndAreNotOverwritten()
    {
        Fresh();
        var story = new ExtendedStory(Chapters);
        story.SaveChapterState(story.Continue().Trim());
        Assert.Equal(0, story.ChapterNum);
        var firstSave = PlayerPrefs.GetString("ChapterSave:Chapter 1");
        story.SaveChapterState(story.Continue().Trim());
        Assert.Equal(1, story.ChapterNum);
        story.SaveChapterState("Chapter 1");
        Assert.Equal("Chapter 1,Chapter 2", PlayerPrefs.GetString("ChapterSaveKeys"));
        Assert.Equal(firstSave, PlayerPrefs.GetString("ChapterSave:Chapter 1"));
        // A name with a leading space gets ChapterNum -1, which is why the Continue results above
        // are trimmed.
        story.SaveChapterState(" Chapter 2");
        Assert.Equal(-1, story.ChapterNum);
    }

    [Fact]
    public void ProgressLoadsBackAndANullSaveIsRefused()
    {
        Fresh();
        var story = new ExtendedStory(Chapters);
        story.Continue();
        story.Continue();
        story.SaveCurrentState();
        var loaded = new ExtendedStory(Chapters);
        loaded.LoadProgress(PlayerPrefs.GetString("ContinueSave"));
        Assert.Equal(5, loaded.variablesState["Gold"]);
        Assert.False(loaded.canContinue);
        // A null save throws, with a message that names the cause.
        var e = Assert.Throws<System.NullReferenceException>(() => loaded.LoadProgress(null));
        Assert.Equal("Save State Is Null", e.Message);
    }

    [Fact]
    public void ListHelpersDropEmptiesAndKeepTheFirstOfDuplicates()
    {
        Assert.Equal("a,b", StoryExtensions.RemoveEmpties(",a,,b,"));
        Assert.Equal("a,b", StoryExtensions.RemoveDuplicates("a,b,a"));
        // The two lists are merged and the first occurrence is kept: "c,a" plus "a,b" gives
        // "c,a,b".
        Assert.Equal("c,a,b", StoryExtensions.RemoveDuplicates("c,a", "a,b"));
    }

    [Fact]
    public void StripTagsDropsTagsAndAnUnclosedTail()
    {
        Assert.Equal("Hello world", HtmlRemoval.StripTags("<b>Hello</b> <link=\"x\">world</link>"));
        // An unclosed tag drops the text from '<' to the end, leaving the trailing space.
        Assert.Equal("cut ", HtmlRemoval.StripTags("cut <i never closed"));
    }

    [Fact]
    public void MedianTakesTheMiddleOrTheMeanOfTheTwoMiddles()
    {
        // Sorted 1,2,3,4 gives (2+3)/2 = 2.5, an odd count gives its middle value, and an empty
        // array throws.
        Assert.Equal(2.5f, new[] { 4f, 1f, 3f, 2f }.Median());
        Assert.Equal(3.0, new[] { 5.0, 3.0, 1.0 }.Median());
        Assert.Throws<System.ArgumentOutOfRangeException>(() => new float[0].Median());
    }

    [Fact]
    public void TimeDisplayShowsMinutesAndTwoDigitSeconds()
    {
        Fresh();
        var go = new GameObject();
        var display = go.AddComponent<TimeTextDisplay>();
        var minutes = go.AddComponent<TextMeshProUGUI>();
        var seconds = new GameObject().AddComponent<TextMeshProUGUI>();
        // The inner Set's result is the target of the outer Set, so both private text fields land
        // on display.
        Engine.Set(Engine.Set(display, "_minutesText", minutes), "_secondsText", seconds);
        // 125 seconds is 2 minutes and 5 seconds, and the seconds are padded to "05".
        display.SetTime(125);
        Assert.Equal("2:05", minutes.text + ":" + seconds.text);
    }

    [Fact]
    public void ImageNamesSortUnlockedFirstAndFallBackToTheFileName()
    {
        var data = Fresh();
        Directory.CreateDirectory(Path.Combine(data, "Resources", "Characters"));
        // An index line holds a file name and, after ';', an optional localised name.
        File.WriteAllText(Path.Combine(data, "Resources", "Characters", "index.txt"), "Maia;Maia the Brave\nKaha\nAhi@Hura;Ahi@Hura\n");
        var names = new Gallery.ImageNames("Characters/");
        // The second "Maia" line does not add an entry, so Count is 3 and Maia keeps "Maia the
        // Brave".
        foreach (var line in new[] { "Maia;Maia the Brave", "Kaha", "Ahi@Hura;Ahi@Hura", "Maia;Other" }) names.Add(line);
        Assert.Equal(3, names.Count);
        // The expected order puts the unlocked names Ahi@Hura and Kaha ahead of the locked Maia.
        names.SortNames(new[] { "Hura", "Kaha" });
        Assert.Equal(new[] { "Ahi@Hura", "Kaha", "Maia" }, Enumerable.Range(0, 3).Select(names.GetFileName));
        // Kaha has no localised name, so its file name is returned, and an unknown name throws.
        Assert.Equal("Kaha", names.GetLocalisedName("Kaha"));
        Assert.Equal("Maia the Brave", names.GetLocalisedName("Maia"));
        Assert.Throws<System.ArgumentOutOfRangeException>(() => names.GetLocalisedName("Nobody"));
    }
}
