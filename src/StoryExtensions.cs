/*
 * Connects an ink story to the game by binding GetRandomValue as an ink external function and by
 * observing ink variables. Variable changes are routed to the story screen's HUD, background and
 * music, and to PlayerPrefs lists of characters and full images. Random values are seeded from the
 * player's saved choice string and cached in PlayerPrefs under the number of choices made, so the
 * same choice history gets the same number back. Both bind methods write the one static
 * StoryScreen that every UI setter reads, so whichever ran last wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ink.Runtime;
using TMPro;
using UnityEngine;
using Random = System.Random;

public static class StoryExtensions
{
    /// <summary>
    /// PlayerPrefs key holding cached random values as comma-separated "choiceCount:value" entries,
    /// e.g. "3:5,7:2".
    /// </summary>
    internal static readonly string Random_Values_PlayerPrefs_Name = "RandomValues";

    //this is a system for the characters appearing on the left hand side of the screen by default
    //that way it doesnt need to be specified every single time
    internal static string Character_On_Left = string.Empty;

    /// <summary>
    /// The bind methods overwrite this, so passing null, the default, makes the UI setters skip
    /// their work; Unity's bool check also treats a destroyed screen as absent.
    /// </summary>
    private static StoryScreen _storyScreen;

    public static void BindFunctions(this ExtendedStory story,StoryScreen storyScreen = null)
    {
        _storyScreen = storyScreen;

        story.BindExternalFunction<int, int>("GetRandomValue", new Func<int, int, object>((lowerInclusive, upperInclusive) =>
        {
            return GetRandomValue(lowerInclusive, upperInclusive);

        }));

    }

    /// <summary>
    /// Returns the cached value for the current choice count if there is one; otherwise it seeds
    /// System.Random with the sum of the choice characters and caches the result. For example, a
    /// choices string "12" gives seed 49+50=99 and count 2, and the result is stored as "2:value".
    /// </summary>
    private static int GetRandomValue(int lowerInclusive, int upperInclusive)
    {
        int choiceSum = SumStoryChoices();
        int choiceCount = CountStoryChoices();
        int? randomValue = GetSavedRandomValue(choiceCount);

        if (randomValue == null)
        {
            Random random = new Random(choiceSum);

            // Next excludes its upper bound, hence the +1: bounds 1 and 6 call Next(1, 7), which
            // can return 6.
            randomValue = random.Next(lowerInclusive, upperInclusive + 1);
            SaveRandomValue(randomValue.Value, choiceCount);

        }

        return randomValue.Value;
    }

    private static int? GetSavedRandomValue(int choiceCount)
    {
        // A missing key yields an empty string, which splits into one empty entry, matches
        // nothing, and leads to null.
        string currentValues = PlayerPrefs.GetString(Random_Values_PlayerPrefs_Name);
        List<string> currentValuesList
            = currentValues.Split(',').ToList();

        // The colon in the prefix keeps count 3 from matching an entry such as "31:4".
        string relatedString
            = currentValuesList.FirstOrDefault(x => x.StartsWith(choiceCount + ":"));

        if (!string.IsNullOrEmpty(relatedString))
        {
            string[] bothNumbers = relatedString.Split(':');

            int savedRandomValue
                = System.Convert.ToInt32(bothNumbers[1]);

            return savedRandomValue;

        }

        return null;
    }

    private static string GetCurrentChoices()
    {

        string choicesstring = PlayerPrefs.GetString("Choices", string.Empty);

        // While the screen replays a saved game, only the first CurrentChoiceCount + 1 characters
        // are used, so the seed and cache key match the point being replayed; the saved string
        // must be at least that long or Substring throws.
        if (_storyScreen && _storyScreen.m_loading)
        {
            choicesstring = choicesstring.Substring(0, _storyScreen.CurrentChoiceCount + 1);
        }

        return choicesstring;

    }

    /// <summary>
    /// Adds each character's UTF-16 code, so order does not change the seed: "12" and "21" both sum
    /// to 99.
    /// </summary>
    private static int SumStoryChoices()
    {

        int choiceSum = 0;

        string usersChoices = GetCurrentChoices();

        foreach (char character in usersChoices)
        {
            choiceSum += Convert.ToInt32(character);
        }

        return choiceSum;

    }

    private static int CountStoryChoices()
    {
        int choiceCount = GetCurrentChoices().Length;

        return choiceCount;

    }

    /// <summary>
    /// The first value stored for a choice count is kept; if an entry already exists, nothing is
    /// written.
    /// </summary>
    private static void SaveRandomValue(int randomValue, int choiceCount)
    {
        List<string> currentValuesList = new List<string>();

        // Starting from an empty list when the key is absent keeps a blank first entry out of the
        // joined string.
        if (PlayerPrefs.HasKey(Random_Values_PlayerPrefs_Name))
        {
            string currentValues = PlayerPrefs.GetString(Random_Values_PlayerPrefs_Name);
            currentValuesList = currentValues.Split(',').ToList();

            if (ChoiceCountAlreadyInList(choiceCount, currentValuesList))
            {
                return;
            }

        }

        currentValuesList.Add(choiceCount + ":" + randomValue);

        string finalString
            = string.Join(",", currentValuesList.ToArray());

        PlayerPrefs.SetString(Random_Values_PlayerPrefs_Name, finalString);

    }

    /// <summary>
    /// Zero matches means not cached and one means cached; more than one throws, because
    /// SaveRandomValue only appends after this returns false.
    /// </summary>
    private static bool ChoiceCountAlreadyInList(int choiceCount, List<string> list)
    {
        int foundItems = list.Count(x => x.StartsWith(choiceCount + ":"));

        if (foundItems == 0)
        {
            return false;
        }
        else if (foundItems == 1)
        {
            return true;

        }
        else if (foundItems > 1)
        {
            throw new InvalidOperationException("Should Never Be More Than 1 Entry Per ChoiceCount in RandomValues");

        }
        else
        {
            throw new InvalidOperationException();
        }

    }

    /// <summary>
    /// Each callback casts the new value to int or string to match the type the setter it calls
    /// expects.
    /// </summary>
    public static void BindVariablesObservers(this ExtendedStory story, StoryScreen storyScreen = null)
    {
        _storyScreen = storyScreen;

        // This is a shortcut to adding an observer to the most useful variables

        story.ObserveVariable("Player_Health", (varName, newValue) => SetHealthInUI((int)newValue));
        story.ObserveVariable("Player_Max_Health", (varName, newValue) => SetMaxHealthInUI((int)newValue));
        story.ObserveVariable("Mana_Score", (varName, newValue) => SetManaInUI((int)newValue));
        story.ObserveVariable("Background_Name", (varName, newValue) => SetStoryBackground((string)newValue));
        story.ObserveVariable("Music_Name", (varName, newValue) => SetMusic((string)newValue));
        story.ObserveVariable("FullImage_Name_List", (varName, newValue) => SetFullImageNames((string)newValue));

        story.ObserveVariable("Character_Name_List", (varName, newValue) => SetCharacterNames((string)newValue));
        story.ObserveVariable("Character_On_Left", (varName, newValue) => SetCharacterOnLeft(newValue));

    }

    /// <summary>
    /// Drops empty items: "a,,b," becomes "a,b".
    /// </summary>
    internal static string RemoveEmpties(string inputString)
    {
        var splitValues = inputString.Split(new[] { ',' },
            StringSplitOptions.RemoveEmptyEntries);

        string outputStrings = string.Join(",", splitValues);

        return outputStrings;

    }

    /// <summary>
    /// Keeps each comma-separated item once: "a,b,a" gives "a" and "b".
    /// </summary>
    internal static string RemoveDuplicates(string inputString)
    {
        var splitValues = inputString.Split(new[] { ',' });

        string outputStrings = string.Join(",", splitValues.Distinct().ToArray());

        return outputStrings;

    }

    /// <summary>
    /// Merges new items into an existing list, keeping each once: input "a,b" with existing "b,c"
    /// gives a, b and c. Empties are removed from the existing string, so an empty stored value
    /// adds no blank item.
    /// </summary>
    internal static string RemoveDuplicates(string inputString, string existingString)
    {
        var firstArray = inputString.Split(new[] { ',' });
        var secondArray = existingString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        var combinedArray = firstArray.Concat(secondArray).ToArray();

        string outputString = string.Join(",", combinedArray.Distinct().ToArray());

        return outputString;

    }

    /// <summary>
    /// Names are only ever added: the new list is merged into the stored "Characters" list and
    /// saved back.
    /// </summary>
    private static void SetCharacterNames(string newValue)
    {
        var splitValues
            =StoryExtensions.RemoveEmpties(newValue);

        string currentStrings = PlayerPrefs.GetString(StoryExtensions.Characters_PlayerPrefs_Name);
        string outputStrings = StoryExtensions.RemoveDuplicates(splitValues, currentStrings);

        //Save The String To PlayerPrefs
        PlayerPrefs.SetString(StoryExtensions.Characters_PlayerPrefs_Name, outputStrings);
    }

    internal static readonly string FullImages_PlayerPrefs_Name = "FullImages";
    internal static readonly string Characters_PlayerPrefs_Name = "Characters";

    /// <summary>
    /// Same merge as SetCharacterNames, saved under the "FullImages" key.
    /// </summary>
    private static void SetFullImageNames(string newValue)
    {

        var splitValues
            =StoryExtensions.RemoveEmpties(newValue);

        string currentStrings = PlayerPrefs.GetString(StoryExtensions.FullImages_PlayerPrefs_Name);
        string outputStrings = StoryExtensions.RemoveDuplicates(splitValues, currentStrings);

        //Save The String In PlayerPrefs
        PlayerPrefs.SetString(StoryExtensions.FullImages_PlayerPrefs_Name, outputStrings);
    }

    private static void SetCharacterOnLeft(object newValue)
    {

        Character_On_Left = (string)newValue;

    }

    /// <summary>
    /// Pushes each ink global variable's current value through the setters the observers use, so
    /// the HUD, background, music and saved lists match a loaded state; names not in the switch are
    /// ignored.
    /// </summary>
    public static void LoadVariables(this ExtendedStory story)
    {
        foreach (var variableName in story.variablesState)
        {
            var variableValue = story.variablesState[variableName];

            switch (variableName)
            {

                case "Player_Health":
                    SetHealthInUI((int)variableValue);

                    break;

                case "Player_Max_Health":
                    SetMaxHealthInUI((int)variableValue);

                    break;

                case "Mana_Score":
                    SetManaInUI((int)variableValue);

                    break;

                case "Background_Name":
                    SetStoryBackground((string)variableValue);

                    break;

                case "Music_Name":
                    SetMusic((string)variableValue);

                    break;

                case "Character_Name_List":
                    SetCharacterNames((string)variableValue);

                    break;

                case "Character_On_Left":
                    SetCharacterOnLeft(variableValue);

                    break;

            }
        }

    }

    /// <summary>
    /// A null name throws; otherwise music plays only when a screen is bound.
    /// </summary>
    private static void SetMusic(string musicFilename)
    {

        if (musicFilename == null)
            throw new NullReferenceException("No Music File Name Specified");
        else if (_storyScreen)
            _storyScreen.PlayMusic(musicFilename);
    }

    private static void SetStoryBackground(string newBackgroundName)
    {
        if (_storyScreen)
        {
            // Backgrounds fade during normal play but switch at once while a save is loading.
            bool isFading = !_storyScreen.m_loading;

            _storyScreen._paragraphHolder._backgroundManager.SetImageSet(newBackgroundName, isFading);
            // Called after SetImageSet, so it runs with the new background already set.
            _storyScreen._paragraphHolder.SetContrastingTextColor();

        }
    }

    private static void SetHealthInUI(int newHealthValue)
    {

        if (_storyScreen)
        {
            _storyScreen.m_storyHUD.UpdateHealthDisplay(newHealthValue);
        }

    }

    private static void SetMaxHealthInUI(int newMaxHealthValue)
    {

        if (_storyScreen)
        {
            _storyScreen.m_storyHUD.UpdateMaxHealthDisplay(newMaxHealthValue);
        }

    }

    private static void SetManaInUI(int newManaValue)
    {
        if (_storyScreen)
        {
            _storyScreen.m_storyHUD.UpdateManaDisplay(newManaValue);
        }

    }

}
