using UnityEngine;
using Object = UnityEngine.Object;

namespace SpellBrigadeHealthBars.Game;

/// <summary>
/// Development spawner for testing. Off by default: nothing runs and nothing
/// is read.
///
/// Elites are spawned through EnemySpawner.SpawnEliteEnemy, on the host only.
/// </summary>
internal static class TestHotkeys
{
    static bool _keyboardRead;
    static int _next;

    public static void Update()
    {
        // The setting is checked before the keyboard is touched, so nothing is read when it is
        // off.
        if (!ModConfig.TestHotkeys.Value)
        {
            return;
        }

        // The first Keyboard.current access is bracketed by two log lines, so a failure there
        // shows between them.
        bool first = !_keyboardRead;
        _keyboardRead = true;
        if (first)
        {
            ModLog.Step("first Keyboard.current read");
        }
        var kb = UnityEngine.InputSystem.Keyboard.current;
        if (first)
        {
            ModLog.Step("first Keyboard.current read done");
        }
        if (kb == null)
        {
            return;
        }

        // Ctrl+B only. No unmodified keys: they would also fire while typing.
        if (!kb.leftCtrlKey.isPressed && !kb.rightCtrlKey.isPressed)
        {
            return;
        }
        // wasPressedThisFrame fires once per press, not on every frame the key is held.
        if (kb.bKey.wasPressedThisFrame)
        {
            SpawnElite();
        }
    }

    /// <summary>
    /// Every elite the current run lists, cycling, spawned through
    /// EnemySpawner.SpawnEliteEnemy.
    /// </summary>
    static void SpawnElite()
    {
        var run = NetworkSingleton<RunManager>.Instance;
        if (run == null)
        {
            ModLog.Info("Ctrl+B: not in a run.");
            return;
        }
        // The first lookup is logged once; each step around the spawn is logged
        // so a failure can be matched to its line.
        ModLog.StepOnce("spawner", "first Ctrl+B: finding EnemySpawner");
        var spawner = Object.FindObjectOfType<EnemySpawner>();
        if (spawner == null)
        {
            ModLog.Info("Ctrl+B: the run has no enemy spawner yet.");
            return;
        }
        var net = Unity.Netcode.NetworkManager.Singleton;
        // Only the server side, which includes the host, may spawn; clients stop here.
        if (net == null || !net.IsServer)
        {
            ModLog.Info("Ctrl+B: only the host can spawn enemies.");
            return;
        }
        // The live run's configuration first; the biome configurations are
        // reached only when it lists none.
        var elites =
            ElitesOf(run.Configuration) ??
            ElitesOf(run.verdantMeadowsConfiguration) ??
            ElitesOf(run.frozenAncientsConfiguration) ??
            ElitesOf(run.pyrestormPitConfiguration) ??
            ElitesOf(run.astralPlanesConfiguration);
        if (elites == null)
        {
            ModLog.Info("Ctrl+B: this run lists no elite enemies.");
            return;
        }
        // The counter persists across presses and increments even when the entry is empty, so the
        // next press moves on. With 3 elites, presses pick 0, 1, 2, 0.
        int i = _next++ % elites.Count;
        var elite = elites[i];
        if (elite == null)
        {
            ModLog.Info($"Ctrl+B: elite {i + 1} of {elites.Count} is empty; press again for the next one.");
            return;
        }
        ModLog.Step("Ctrl+B: EnemySpawner.SpawnEliteEnemy");
        spawner.SpawnEliteEnemy(elite);
        ModLog.Step("Ctrl+B: SpawnEliteEnemy done");
        ModLog.Info($"Ctrl+B: spawned elite {i + 1} of {elites.Count}.");
    }

    /// <summary>
    /// An empty list also yields null, so the ?? chain skips a configuration that lists no elites.
    /// </summary>
    static Il2CppSystem.Collections.Generic.List<EliteEnemyConfiguration> ElitesOf(RunConfiguration cfg) =>
        cfg != null && cfg.EliteEnemies is { Count: > 0 } list ? list : null;
}
