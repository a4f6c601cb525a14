/*
 * Drives each job of the plug-in end to end. A Host is built from optional cfg text, SetHealth
 * hurts enemies of the run, Frames advances the runner, and the assertions read the log text,
 * GameRun.Bars and BarOver. Every test starts from a fresh Host, and tests that pass an existing
 * Root chain sessions through the same folder. Health must be set before frames run, because a bar
 * only appears after enough frames.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace SpellBrigadeHealthBars.Tests;

/// <summary>One test a job, through Plugin.Load and the runner's frames on the stand-in game's run.</summary>
public class JobTests
{
    [Fact]
    public void Load_WritesTheLogAndDrawsNothingWhenDisabled()
    {
        // With General.Enabled off, the load line still reaches the log, but a hurt enemy and 60
        // frames must leave no bar at all.
        var host = new Host("[General]\nEnabled = false\n");
        Host.SetHealth(host.Run.Listed, 50f);
        host.Frames(60);
        Assert.StartsWith("SpellBrigadeHealthBars 0.1.0 log, started ", host.Log);
        Assert.Contains("INFO  SpellBrigadeHealthBars 0.1.0 loaded (General.Enabled is off: no bars are drawn).", host.Log);
        Assert.Empty(GameRun.Bars());
    }

    [Fact]
    public void Settings_FromTheCfgFileSizeTheBars()
    {
        // 60 frames is past the grace wait seen in the position test, where there is nothing at 20
        // frames and a bar at 40. Size is checked as sizeDelta times localScale, so the check
        // holds whether the size comes from the rect or from the scale.
        var host = new Host("[Bar]\nWidth = 200\nHeight = 30\n");
        Host.SetHealth(host.Run.Listed, 50f);
        host.Frames(60);
        var bar = Assert.Single(GameRun.Bars());
        Assert.Equal(200f, bar.sizeDelta.x * bar.localScale.x, 3);
        Assert.Equal(30f, bar.sizeDelta.y * bar.localScale.y, 3);
    }

    [Fact]
    public void CrashReport_NamesTheLastStepOfASessionThatDidNotQuit()
    {
        // Three sessions share one Root: the first quits through OnApplicationQuit and the second
        // never does. The second must not report a crash, since the session before it quit. The
        // third must name the second's last step and keep the second's log as the prev file.
        var clean = new Host();
        clean.Runner.OnApplicationQuit();
        var crashed = new Host(root: clean.Root);
        Assert.DoesNotContain("did not exit cleanly", crashed.Log);
        // Read before the third Host starts, because starting it moves this log to the prev file.
        string crashedLog = crashed.Log;

        var next = new Host(root: clean.Root);
        Assert.Contains("Previous session did not exit cleanly; its last step was: Load: done", next.Log);
        Assert.Equal(crashedLog, File.ReadAllText(Path.Combine(clean.Root, "SpellBrigadeHealthBars.prev.log")));
    }

    [Fact]
    public void MiniBosses_GetBarsWhileTheirRunLasts()
    {
        // Exploder is added through ExtraTypes, while Bogus is no known type and must only raise a
        // warning.
        var host = new Host("[General]\nExtraTypes = Exploder, Bogus\n[Debug]\nLogEnemyTypes = true\n");
        var extra = GameRun.AddEnemy(EnemyType.Exploder, new Vector3(-1.5f, 0f, 10f), false);
        foreach (var enemy in Enemy.AllEnemies) Host.SetHealth(enemy, 50f);
        host.Frames(60);

        Assert.Contains("Run started: 6 elite enemy types, 2 extra types from the config.", host.Log);
        Assert.Contains("WARN  General.ExtraTypes: 'Bogus' is not an enemy type the game knows", host.Log);
        Assert.Equal(6, host.Log.Split('\n').Count(l => l.Contains("INFO  Enemy type ")));
        // The listed enemy, the hoarder, the elite and the extra each get a bar; the common enemy
        // and the boss never do.
        Assert.All(new[] { host.Run.Listed, host.Run.Hoarder, host.Run.Elite, extra }, e => Assert.NotNull(Host.BarOver(e)));
        Assert.Null(Host.BarOver(host.Run.Common));
        Assert.Null(Host.BarOver(host.Run.Boss));

        // Deactivating an enemy drops its bar on the next frame, leaving 3 of the 4.
        host.Run.Hoarder.gameObject.SetActive(false);
        host.Frames(1);
        Assert.Null(Host.BarOver(host.Run.Hoarder));
        Assert.Equal(3, GameRun.Bars().Length);

        // Destroying the run manager ends the run, and every bar goes with it.
        Object.Destroy(host.Run.RunManager);
        host.Frames(1);
        Assert.Empty(GameRun.Bars());
    }

    [Fact]
    public void Bars_WaitOutTheGraceSitAboveTheEnemyAndFollowItsHealth()
    {
        var host = new Host();
        // A 2160-line screen gives a canvas scale of 0.5, which is why the expected position is
        // the head point halved.
        Screen.width = 3840;
        Screen.height = 2160;
        var listed = host.Run.Listed;
        Host.SetHealth(listed, 40f);
        // The hoarder behind the camera and the elite far to the side are hurt too, yet only one
        // bar may appear, so off-screen enemies get none.
        host.Run.Hoarder.transform.position = new Vector3(0f, 0f, -5f);
        host.Run.Elite.transform.position = new Vector3(100f, 0f, 10f);
        Host.SetHealth(host.Run.Hoarder, 40f);
        Host.SetHealth(host.Run.Elite, 40f);

        // Nothing is drawn after 20 frames and a bar is up after 40, so the grace ends between
        // those counts.
        host.Frames(20);
        Assert.Empty(GameRun.Bars());
        host.Frames(20);
        var bar = Assert.Single(GameRun.Bars());
        // The body is 2.5 high and the bar floats 0.5 above it; the 2160-line screen halves it.
        var head = Camera.main.WorldToScreenPoint(listed.transform.position + Vector3.up * 3f);
        Assert.Equal(head.x / 2f, bar.anchoredPosition.x, 3);
        Assert.Equal(head.y / 2f, bar.anchoredPosition.y, 3);
        // 40 health reads as 0.4 on the slider.
        Assert.Equal(0.4f, bar.GetComponent<Slider>().normalizedValue, 3);

        // Zero health removes the bar on the very next frame.
        Host.SetHealth(listed, 0f);
        host.Frames(1);
        Assert.Empty(GameRun.Bars());
    }

    [Fact]
    public void GameLook_CopiesThePlayersBarArtAndSwitchesWhilePlaying()
    {
        var host = new Host();
        Host.SetHealth(host.Run.Listed, 50f);
        host.Frames(60);
        var bar = Assert.Single(GameRun.Bars());
        // Paths are built relative to the bar, so the names can be compared with the expected
        // layout.
        string PathOf(Transform t) => t.parent == bar ? t.name : PathOf(t.parent) + "/" + t.name;
        var parts = bar.GetComponentsInChildren<Transform>(true).Where(t => t != bar).Select(PathOf).OrderBy(p => p);
        Assert.Equal(new[] { "Background", "Fill Area", "Fill Area/Fill", "Fill Area/Fill/L", "Fill Area/Fill/R" }, parts);
        // The copied art must be inert: no active text, no running animator and no graphic that
        // catches clicks.
        Assert.DoesNotContain(bar.GetComponentsInChildren<TMP_Text>(true), t => t.gameObject.activeSelf);
        Assert.DoesNotContain(bar.GetComponentsInChildren<Animator>(true), a => a.enabled);
        Assert.DoesNotContain(bar.GetComponentsInChildren<Graphic>(true), g => g.raycastTarget);
        // The right cap is hidden at half health and shown at full, so the caps follow the fill.
        var rightCap = bar.Find("Fill Area/Fill/R").gameObject;
        Assert.False(rightCap.activeSelf);
        Host.SetHealth(host.Run.Listed, 100f);
        host.Frames(1);
        Assert.True(rightCap.activeSelf);

        // Turning GameStyle off while playing rebuilds the bar in the plain look, which has no
        // Slider, and the switch is logged.
        ModConfig.GameStyle.Value = false;
        host.Frames(1);
        Assert.Null(Assert.Single(GameRun.Bars()).GetComponent<Slider>());
        Assert.Contains("INFO  Bars now use the plain look.", host.Log);
    }

    [Fact]
    public void BarArt_DescribesThePlayersBarAndTheBossPanelOnce()
    {
        var host = new Host("[Debug]\nLogBarArt = true\n");
        Host.SetHealth(host.Run.Listed, 50f);
        host.Frames(60);
        // Splitting on the header and skipping the first piece leaves one piece per occurrence, so
        // across 60 frames the player bar is described exactly once.
        Assert.Single(host.Log.Split("Bar art: Player health bar 'HealthBar' size=420x59").Skip(1));
        Assert.Contains("\n  Fill Area/Fill/L: active=True enabled=True size=", host.Log);
        Assert.Contains("Bar art: Boss health panel 'BossHealthPanel' size=800x40\n  Bar: ", host.Log);
    }

    [Fact]
    public void SpawnKey_SpawnsTheRunsElitesInTurnOnTheHostOnly()
    {
        // Two presses yield Golem and Wraith, sorted before the comparison, so each press spawns a
        // different elite type of the run.
        var host = new Host("[Debug]\nTestHotkeys = true\n");
        int before = Enemy.AllEnemies.Count;
        host.PressCtrlB();
        host.PressCtrlB();
        Assert.Equal(new[] { EnemyType.Golem, EnemyType.Wraith },
            Enemy.AllEnemies.Skip(before).Select(e => e.EnemyType).OrderBy(t => t));

        // On a client a press only logs a refusal, and with hotkeys off a press does nothing, so
        // the count ends at two more.
        host.Run.Network.IsServer = false;
        host.PressCtrlB();
        Assert.Contains("Ctrl+B: only the host can spawn enemies.", host.Log);
        host.Run.Network.IsServer = true;
        ModConfig.TestHotkeys.Value = false;
        host.PressCtrlB();
        Assert.Equal(before + 2, Enemy.AllEnemies.Count);
    }

    [Fact]
    public void StageErrors_AreLoggedAndTheOtherStagesStillRun()
    {
        var host = new Host("[Debug]\nTestHotkeys = true\n");
        Host.SetHealth(host.Run.Listed, 50f);
        host.Frames(60);
        int before = Enemy.AllEnemies.Count;
        // Nulling Enabled makes the watcher stage throw; finally puts the entry back so the rest
        // of the test and later tests see a real one.
        var enabled = ModConfig.Enabled;
        ModConfig.Enabled = null;
        try
        {
            host.PressCtrlB();
        }
        finally
        {
            ModConfig.Enabled = enabled;
        }
        // The watcher's error is logged, yet the bar stays and the spawn stage still adds one
        // enemy, so one failing stage does not stop the others.
        Assert.Contains("ERROR [watcher] NullReferenceException", host.Log);
        Assert.NotNull(Host.BarOver(host.Run.Listed));
        Assert.Equal(before + 1, Enemy.AllEnemies.Count);
    }
}
