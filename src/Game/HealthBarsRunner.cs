using System;
using UnityEngine;

namespace SpellBrigadeHealthBars.Game;

/// <summary>
/// Enemy health bars, driven once per frame: the enemy watcher, the bar
/// overlay and the test hotkeys, each failing on its own.
/// </summary>
public class HealthBarsRunner : MonoBehaviour
{
    public HealthBarsRunner(IntPtr ptr) : base(ptr) { }

    public void Update()
    {
        // Unscaled time keeps the throttles and retries running while the game is paused.
        float now = Time.unscaledTime;
        // Each stage is wrapped on its own, so one that throws does not stop the rest. Each
        // stage's errors are throttled to one log per 10 s.
        try
        {
            EnemyWatcher.Update(now);
        }
        catch (Exception ex)
        {
            ModLog.ErrorThrottled("watcher", ex, now, 10f);
        }
        try
        {
            BarOverlay.Render(EnemyWatcher.Tracked, now);
        }
        catch (Exception ex)
        {
            ModLog.ErrorThrottled("overlay", ex, now, 10f);
        }
        try
        {
            TestHotkeys.Update();
        }
        catch (Exception ex)
        {
            ModLog.ErrorThrottled("hotkeys", ex, now, 10f);
        }
    }

    /// <summary>Logs a clean exit.</summary>
    public void OnApplicationQuit()
    {
        ModLog.Step(ModLog.CleanExit);
    }
}
