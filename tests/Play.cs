using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>Runs the console player in the test, on its own data folder, and reads what it prints.</summary>
static class Play
{
    public static StringWriter Errors;
    public static string Data;

    /// <summary>Starts the game afresh (on a new data folder unless given one) and waits through the splash to the title.</summary>
    public static string Start(bool toTitle = true, string data = null)
    {
        Errors = new StringWriter();
        Console.SetError(Errors);
        Data = data ?? Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
        string output = Capture(() => Player.Start(Data));
        return toTitle ? output + Run("wait 2.5") : output;
    }

    public static string Run(params string[] commands)
    {
        return Capture(() => { foreach (var command in commands) Player.Run(command); });
    }

    static string Capture(Action action)
    {
        var saved = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { action(); }
        finally { Console.SetOut(saved); }
        return output.ToString();
    }

    /// <summary>Clicks through the story: each label clicked, then time for the paragraph and choices.</summary>
    public static string Story(params string[] labels)
    {
        return string.Concat(labels.Select(label => Run("click " + label, "wait 2")));
    }

    /// <summary>From the title: begin, close the chapter image, and reach the first choice.</summary>
    public static string ToFirstChoice()
    {
        return Story("Begin", "Continue", "Close Image", "Continue", "Continue");
    }

    /// <summary>From the title: begin (saving chapter 1), then home and the chapter select.</summary>
    public static string ToChapterSelect()
    {
        return Story("Begin") + Run("click Options", "click Home", "wait 1", "click Chapters", "wait 1");
    }

    /// <summary>From the first choice to the end of chapter 1.</summary>
    public static readonly string[] ChapterOneEnd = { "Walk in together", "Continue", "Continue", "Continue", "Continue" };

    /// <summary>From the title: play chapter 1 through and begin chapter 2.</summary>
    public static void ToChapterTwo()
    {
        ToFirstChoice();
        Story(ChapterOneEnd);
        Story("Next Chapter", "Continue");
    }

    public static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }
}
