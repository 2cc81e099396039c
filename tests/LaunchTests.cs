/*
 * Checks that a first launch goes from Splash to the Start scene within 2.5 seconds of play, and
 * that after a relaunch Splash leads straight to Main with full strength and health.
 */
using UnityEngine;
using Xunit;

public class LaunchTests : Play
{
    [Fact]
    public void FirstLaunchShowsTheIntroAndTheNextGoesStraightToMain()
    {
        Engine.Start("Splash");
        Assert.Contains("Canvas/Splash/Image/Text", Look());
        Wait(2.5f);
        Assert.Contains("[scene] Start", Output.ToString());

        Relaunch();
        Engine.Start("Splash");
        Wait(2.5f);
        Assert.EndsWith("[scene] Main\n", Output.ToString());
        Assert.Contains("Status/Strength \"100/100\"", Look());
        Assert.Contains("Status/Health \"100/100\"", Look());
    }
}
