/*
 * Calls the plug-in's rules directly: when a bar shows, how full it is, whether a screen point
 * counts, the canvas scale, parsing of ExtraTypes and which enemy types qualify. It also covers
 * the log's crash detection and error throttling. The ModLog tests point BepInEx's root at a new
 * temp folder before Init, so each starts from its own log files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using SpellBrigadeHealthBars.Core;
using Xunit;

// The plug-in keeps its state in static classes, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpellBrigadeHealthBars.Tests;

/// <summary>The rules the jobs rest on, each called directly.</summary>
public class RuleTests
{
    [Fact]
    public void ShouldShow_AppearsOnceHurtStaysUpAndHidesWhenDeadOrUnknown()
    {
        // Full health hides the bar until it has been shown once, and after that the bar stays up
        // even at full. Zero health, zero max or NaN in either argument hides it.
        Assert.False(BarRules.ShouldShow(100f, 100f, false));
        Assert.True(BarRules.ShouldShow(99f, 100f, false));
        Assert.True(BarRules.ShouldShow(100f, 100f, true));
        Assert.False(BarRules.ShouldShow(0f, 100f, true));
        Assert.False(BarRules.ShouldShow(50f, 0f, true));
        Assert.False(BarRules.ShouldShow(float.NaN, 100f, true));
        Assert.False(BarRules.ShouldShow(50f, float.NaN, true));
    }

    [Fact]
    public void Fill_IsTheShareOfMaxClampedToZeroToOne()
    {
        // 25 of 100 gives 0.25. Above max clamps to 1 and below zero to 0, and a zero max or NaN
        // reads as 0.
        Assert.Equal(0.25f, BarRules.Fill(25f, 100f));
        Assert.Equal(1f, BarRules.Fill(150f, 100f));
        Assert.Equal(0f, BarRules.Fill(-5f, 100f));
        Assert.Equal(0f, BarRules.Fill(50f, 0f));
        Assert.Equal(0f, BarRules.Fill(float.NaN, 100f));
    }

    [Fact]
    public void OnScreen_IncludesTheEdgesAndExcludesBehindTheCamera()
    {
        // Both corners count as on screen. A depth of 0 counts as behind the camera, and half a
        // pixel past either edge is off.
        Assert.True(BarRules.OnScreen(0f, 0f, 1f, 1920f, 1080f));
        Assert.True(BarRules.OnScreen(1920f, 1080f, 1f, 1920f, 1080f));
        Assert.False(BarRules.OnScreen(960f, 540f, 0f, 1920f, 1080f));
        Assert.False(BarRules.OnScreen(-0.5f, 540f, 1f, 1920f, 1080f));
        Assert.False(BarRules.OnScreen(960f, 1080.5f, 1f, 1920f, 1080f));
    }

    [Fact]
    public void CanvasScale_ScalesTo1080LinesOrOneWhenUnknown()
    {
        // 2160 lines gives 1080 / 2160 = 0.5, and a height of 0 gives 1.
        Assert.Equal(0.5f, BarRules.CanvasScale(2160f));
        Assert.Equal(1f, BarRules.CanvasScale(0f));
    }

    [Fact]
    public void ExtraTypesParser_SplitsTrimsAndIgnoresCase()
    {
        // Commas and semicolons both split, empty pieces are dropped, and names match without
        // regard to case, so Elite and elite count as one entry.
        var names = ExtraTypesParser.Parse(" Elite, elite;;Hoarder ; ");
        Assert.Equal(2, names.Count);
        Assert.Contains("ELITE", names);
        Assert.Contains("Hoarder", names);
        Assert.Empty(ExtraTypesParser.Parse(null));
        Assert.Empty(ExtraTypesParser.Parse("  "));
    }

    [Theory]
    [InlineData(7, "Golem", false, true)]
    [InlineData(1, "HydraHealer", false, true)]
    [InlineData(1, "Hoarder", false, true)]
    [InlineData(1, "EliteKnight", false, true)]
    [InlineData(1, "Snake", false, true)]
    [InlineData(1, "Slime", false, false)]
    [InlineData(1, "eliteKnight", false, false)]
    [InlineData(7, "Hoarder", true, false)]
    public void MiniBossRule_QualifiesEliteNamedAndExtraTypesButNeverTheBoss(int typeId, string typeName, bool isBoss, bool expected)
    {
        // Type 7 qualifies through the elite set; HydraHealer, Hoarder and EliteKnight qualify by
        // name, and Snake through the extra list. The name match is case-sensitive, so eliteKnight
        // fails, and a boss never qualifies, even with an elite id and a qualifying name.
        var elites = new HashSet<int> { 7 };
        var extra = ExtraTypesParser.Parse("snake");
        Assert.Equal(expected, MiniBossRule.Qualifies(typeId, typeName, isBoss, elites, extra));
    }

    [Theory]
    [InlineData("10:00:00.000 STEP  Load: done\n10:00:01.000 INFO  x\n", "Load: done")]
    [InlineData("10:00:00.000 STEP  Load: done\n10:00:09.000 STEP  clean exit\n", null)]
    [InlineData("10:00:00.000 INFO  no steps\n", null)]
    public void ModLogInit_ReportsOnlyASessionWhoseLastStepIsNotACleanExit(string previous, string expected)
    {
        // The last STEP line decides. Load: done followed by an INFO line still counts as a crash,
        // a final clean exit step does not, and a log without steps reports nothing. The old log
        // is copied to the prev file unchanged in every case.
        Paths.BepInExRootPath = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(ModLog.FilePath, previous);
        ModLog.Init(new ManualLogSource("test"));
        Assert.Equal(expected, ModLog.PreviousCrashStep);
        Assert.Equal(previous, File.ReadAllText(ModLog.PreviousFilePath));
        Assert.Equal(expected != null, File.ReadAllText(ModLog.FilePath).Contains("did not exit cleanly"));
    }

    [Fact]
    public void ErrorThrottled_LogsAKeyOncePerInterval()
    {
        Paths.BepInExRootPath = Directory.CreateTempSubdirectory().FullName;
        ModLog.Init(new ManualLogSource("test"));
        var ex = new InvalidOperationException("boom");
        // With a 10-second interval, times 0 and 10 are logged while 5 and 12 fall inside an
        // interval. A different key has its own clock, so it is logged at 12.
        foreach (float now in new[] { 0f, 5f, 10f, 12f })
            ModLog.ErrorThrottled("throttle-test", ex, now, 10f);
        ModLog.ErrorThrottled("other-key", ex, 12f, 10f);
        var lines = File.ReadAllLines(ModLog.FilePath);
        Assert.Equal(2, lines.Count(l => l.Contains("[throttle-test] InvalidOperationException: boom")));
        Assert.Single(lines, l => l.Contains("[other-key]"));
    }
}
