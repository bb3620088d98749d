/*
 * Tests a slime game scene by driving its UI with text commands passed to Host.Execute and then
 * checking panels, slime settings, the slime texture and stored guess timing. Each test gets a new
 * instance, so the constructor clears PlayerPrefs and reloads the scene first. It then caches the
 * slime's Slimer and GuessingGame components. The helpers find UI objects by name under the canvas
 * and read the colours offered on the guess buttons. Colours are compared by hue.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameTests
{
    readonly Slimer slimer;
    readonly GuessingGame guessing;

    public GameTests()
    {
        // Clearing PlayerPrefs before loading keeps guess counts and stored times from earlier
        // tests out, so a fresh scene starts with one guess.
        PlayerPrefs.DeleteAll();
        Scene.Load();
        slimer = Scene.Slime.GetComponent<Slimer>();
        guessing = Scene.Slime.GetComponent<GuessingGame>();
    }

    static GameObject Find(string name) => GameUtils.FindDeepChild(Scene.Canvas, name);

    /// <summary>
    /// Reads the swatch colour from the child named "Color" under a guess button.
    /// </summary>
    static Color OfferedColor(string button) => GameUtils.FindDeepChild(Find(button), "Color").GetComponent<Image>().color;

    static float Hue(Color color) => GameUtils.GetColorHue(color);

    /// <summary>
    /// Read fresh from the material on each use, so it reflects texture swaps such as "default" and
    /// "__monster".
    /// </summary>
    Texture2D SlimeTexture => (Texture2D)Scene.Slime.GetComponent<Renderer>().material.mainTexture;

    [Fact]
    public void GuessingRoundRevealsTheAnswerAndGoesBack()
    {
        Host.Execute("click GuessButton");
        Assert.False(Find("MainUI").activeSelf);
        // Both offered colours are captured before guessing, because the slime's final colour is
        // compared with whichever one matches the outcome.
        Color picked = OfferedColor("Guess1");
        Color other = OfferedColor("Guess2");

        Host.Execute("click Guess1");
        Assert.True(Find("StirSlimePanel").activeInHierarchy);
        // Picking a guess tightens the movement constraint to 0.04, and the round's end puts it
        // back to 0.1.
        Assert.Equal(0.04f, slimer.relativeMovementConstraint);
        Host.Execute("drag 300 700 800 1200 14");
        // The drag must fill the progress slider to at least 0.9.
        Assert.InRange(Find("ProgressSlider").GetComponent<Slider>().value, 0.9f, 1f);
        Host.Execute("wait 8");

        bool correct = Find("GuessCorrectPanel").activeSelf;
        Assert.NotEqual(correct, Find("GuessWrongPanel").activeSelf);
        // Index 128 + 128 * 256 = 32896 is pixel (128, 128) in GetPixels' row-major order, the
        // centre of a 256-pixel-wide texture.
        Color centre = SlimeTexture.GetPixels()[128 + 128 * 256];
        // The precision argument 2 compares the hues rounded to two decimals.
        Assert.Equal(Hue(correct ? picked : other), Hue(centre), 2);
        Assert.Equal(0.1f, slimer.relativeMovementConstraint);

        Host.Execute("click DoneButton");
        Assert.True(Find("MainUI").activeSelf);
        Assert.False(Find("GuessPanel").activeSelf);
        Assert.Equal("default", SlimeTexture.name);
        // Done resets the texture name to "default" and the camera's orthographic size to 5.
        Assert.Equal(5, slimer.MainCamera.orthographicSize);
    }

    [Fact]
    public void MonsterModeRidesFacesPlaysSoundsOnceAndCloses()
    {
        // Sound and mouth events are counted from console lines, so Console.Out is redirected and
        // later restored before the log is read.
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        Host.Execute("click MonsterButton");
        // Monster mode adds three children under SlimeChildren.
        Assert.Equal(3, slimer.SlimeChildren.transform.childCount);
        Assert.Equal("__monster", SlimeTexture.name);

        Host.Execute("drag 540 700 540 1300 0.5");
        Host.Execute("tap 540 900");
        Host.Execute("wait 6");
        Console.SetOut(console);
        string log = output.ToString();
        // The stretch lasts 0.3 s, shorter than its sound, so the sound starts once.
        Assert.Equal(new[] { "stretch", "ouch", "yawn" }, Regex.Matches(log, @"Sound: (\w+)").Select(m => m.Groups[1].Value));
        // The log must contain exactly three "MonsterMouth: Open" lines.
        Assert.Equal(3, Regex.Matches(log, "MonsterMouth: Open").Count);

        Host.Execute("click CloseButton");
        Assert.Equal(0, slimer.SlimeChildren.transform.childCount);
        Assert.False(Find("MonsterPanel").activeSelf);
        Assert.True(Find("MainUI").activeSelf);
    }

    [Fact]
    public void WrongOptionIsNeverTheCorrectOneNorNextToIt()
    {
        // The six palette colours are read in child order, so IndexOf gives each offered colour's
        // position in the palette.
        Color[] options = Enumerable.Range(0, 6).Select(i => Find("GuessColorOptions").transform.GetChild(i).GetComponent<Image>().color).ToArray();
        for (int round = 0; round < 60; round++)
        {
            guessing.Init();
            int first = Array.IndexOf(options, OfferedColor("Guess1"));
            int second = Array.IndexOf(options, OfferedColor("Guess2"));
            // The indices must differ by at least 2: for example, 2 and 3 fail and 2 and 4 pass.
            Assert.True(Math.Abs(first - second) >= 2, $"options {first} and {second}");
        }
    }

    [Fact]
    public void GuessesRefillOneAtATime()
    {
        Assert.Equal(1, guessing.GetAvailableGuessCount());
        Host.Execute("click GuessButton");
        Host.Execute("click Guess1");
        Assert.Equal(0, guessing.GetAvailableGuessCount());
        // After the only guess is spent, the next one is 1200 s away, and the range allows one
        // second to pass.
        Assert.InRange(guessing.GetSecondsToNextGuess(), 1199, 1200);

        guessing.CreditGuess();
        guessing.CreditGuess();
        // Two credits still give a count of 1.
        Assert.Equal(1, guessing.GetAvailableGuessCount());

        // Backdating the stored time by 5 minutes leaves 1200 − 300 = 900 s, so the wait is
        // counted from LastChallengeTime.
        GameUtils.SetPrefsDate("LastChallengeTime", DateTime.UtcNow.AddMinutes(-5));
        Assert.InRange(guessing.GetSecondsToNextGuess(), 899, 900);
        GameUtils.SetPrefsDate("LastChallengeTime", DateTime.UtcNow.AddHours(1));
        // A stored time one hour ahead brings the count back to 0 despite the credits.
        Assert.Equal(0, guessing.GetAvailableGuessCount());
    }

    [Fact]
    public void CancelledRoundPutsTheSlimerSettingsBack()
    {
        Host.Execute("click GuessButton");
        Host.Execute("click Guess2");
        // During a round, isFixedDuringSwipe is false.
        Assert.False(slimer.isFixedDuringSwipe);

        Host.Execute("click CancelButton");
        // Cancelling restores all three Slimer settings at once.
        Assert.Equal((0.1f, 0.25f, true), (slimer.relativeMovementConstraint, slimer.physicsSpeed, slimer.isFixedDuringSwipe));
        Assert.True(Find("MainUI").activeSelf);
        Assert.False(Find("GuessPanel").activeSelf);
    }
}
