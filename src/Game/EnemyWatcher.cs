/*
 * Keeps the list of enemies that get bars during a run; BarOverlay reads that list. Update runs
 * each frame. It treats a missing RunManager, or General.Enabled being off, as no run and clears
 * all state. A RunManager with a new native pointer starts a new run, which collects elite types
 * from the run configurations and reads the extra type names. At most every ScanInterval seconds,
 * Scan adds newly active enemies that TryTrack accepts, drops those no longer active, and rebuilds
 * Tracked.
 */
using System;
using System.Collections.Generic;
using SpellBrigadeHealthBars.Core;
using UnityEngine;

namespace SpellBrigadeHealthBars.Game;

/// <summary>
/// One record per tracked enemy. Shown and Since are written each frame by BarOverlay.Render and
/// survive as long as the enemy stays in ById.
/// </summary>
internal sealed class TrackedEnemy
{
    public Enemy Enemy;
    public EnemyHealthContainer Health;
    public float Height;
    public bool Shown;
    /// <summary>When the enemy's current active stretch began; 0 = not active.</summary>
    public float Since;
}

internal static class EnemyWatcher
{
    /// <summary>
    /// Keyed by Unity instance ID, so a tracked enemy keeps the same record, with its Shown and
    /// Since state, from scan to scan.
    /// </summary>
    private static readonly Dictionary<int, TrackedEnemy> ById = new Dictionary<int, TrackedEnemy>();
    /// <summary>
    /// Seen and Gone are scratch sets that are cleared and refilled on every scan.
    /// </summary>
    private static readonly HashSet<int> Seen = new HashSet<int>();
    private static readonly List<int> Gone = new List<int>();

    /// <summary>
    /// Rebuilt from ById at the end of each scan, in dictionary enumeration order.
    /// </summary>
    public static readonly List<TrackedEnemy> Tracked = new List<TrackedEnemy>();

    private static readonly HashSet<int> EliteTypes = new HashSet<int>();
    /// <summary>First decision per enemy type in this run: true if it gets a bar.</summary>
    private static readonly Dictionary<int, bool> TypeVerdict = new Dictionary<int, bool>();
    private static HashSet<string> _extraNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// The RunManager's native pointer. A different pointer means a different RunManager instance,
    /// and so a new run.
    /// </summary>
    private static nint _runPtr;
    /// <summary>
    /// Zero after EndRun, so the first Update of a new run scans at once.
    /// </summary>
    private static float _nextScan;

    private const float DefaultHeight = 2f;

    /// <summary>
    /// Called every frame. Outside a run, or with General.Enabled off, the run's state is cleared.
    /// A new RunManager starts a run; its enemies are scanned every General.ScanInterval seconds.
    /// </summary>
    public static void Update(float now)
    {
        // A disabled mod is handled exactly like being outside a run, so switching it off clears
        // everything on the next frame.
        var rm = ModConfig.Enabled.Value ? NetworkSingleton<RunManager>.Instance : null;
        if (rm == null)
        {
            EndRun();
            return;
        }
        if (rm.Pointer != _runPtr) StartRun(rm);
        if (now < _nextScan) return;
        // The next scan is timed from now, not from the previous deadline, so a late frame does
        // not cause catch-up scans.
        _nextScan = now + ModConfig.ScanInterval.Value;
        Scan();
    }

    private static void EndRun()
    {
        // Outside a run this returns immediately, so the per-frame call clears things only once.
        if (_runPtr == IntPtr.Zero && ById.Count == 0) return;
        _runPtr = IntPtr.Zero;
        ById.Clear();
        Tracked.Clear();
        EliteTypes.Clear();
        TypeVerdict.Clear();
        _nextScan = 0f;
    }

    private static void StartRun(RunManager rm)
    {
        // Clearing first keeps the previous run's elites and type verdicts from carrying over.
        EndRun();
        _runPtr = rm.Pointer;
        // Elite types are merged from the main configuration and four biome configurations; null
        // ones are skipped inside AddElites.
        AddElites(rm.Configuration);
        AddElites(rm.verdantMeadowsConfiguration);
        AddElites(rm.frozenAncientsConfiguration);
        AddElites(rm.pyrestormPitConfiguration);
        AddElites(rm.astralPlanesConfiguration);
        // Extra names are read only here, so a change to General.ExtraTypes takes effect at the
        // next run. Unknown names only produce a warning and remain in the set.
        _extraNames = ExtraTypesParser.Parse(ModConfig.ExtraTypes.Value);
        foreach (var name in _extraNames)
            if (!Enum.TryParse(name, ignoreCase: true, out EnemyType _))
                ModLog.Warn($"General.ExtraTypes: '{name}' is not an enemy type the game knows; it is ignored.");
        ModLog.Info($"Run started: {EliteTypes.Count} elite enemy types, {_extraNames.Count} extra types from the config.");
    }

    /// <summary>Adds the elite enemy types of one run configuration, if there is one.</summary>
    private static void AddElites(RunConfiguration cfg)
    {
        // An exception stops reading this configuration, but elites added before it stay. The key
        // "elites" limits this to one warning per session.
        try
        {
            if (cfg == null) return;
            var groups = cfg.EliteEnemies;
            if (groups == null) return;
            for (int g = 0; g < groups.Count; g++)
            {
                var group = groups[g];
                if (group == null) continue;
                var weights = group.weightedEnemies;
                if (weights == null) continue;
                for (int k = 0; k < weights.Count; k++)
                {
                    var we = weights[k];
                    if (we == null) continue;
                    EliteTypes.Add((int)we.Enemy);
                }
            }
        }
        catch (Exception e)
        {
            ModLog.WarnOnce("elites", "Could not read the run's elite enemy types: " + e.Message);
        }
    }

    private static void Scan()
    {
        var all = Enemy.AllEnemies;
        if (all == null) return;

        Seen.Clear();
        for (int i = 0; i < all.Count; i++)
        {
            Enemy e = all[i];
            // Inactive enemies are not marked Seen, so they are dropped below. If they come back,
            // they get a fresh record with Since at 0.
            if (e == null || !e.isActiveAndEnabled) continue;
            int id = e.GetInstanceID();
            if (ById.ContainsKey(id)) { Seen.Add(id); continue; }
            try
            {
                var t = TryTrack(e);
                // Rejected enemies are not stored, so they are tried again on each scan; a cached
                // negative verdict makes that retry cheap.
                if (t == null) continue;
                ById[id] = t;
                Seen.Add(id);
            }
            catch (Exception ex)
            {
                ModLog.WarnOnce("track", "Could not read an enemy: " + ex.Message);
            }
        }

        // Removals are collected first and applied afterwards, because removing keys while
        // enumerating the dictionary would throw.
        Gone.Clear();
        foreach (var id in ById.Keys)
            if (!Seen.Contains(id)) Gone.Add(id);
        for (int i = 0; i < Gone.Count; i++) ById.Remove(Gone[i]);

        Tracked.Clear();
        foreach (var t in ById.Values) Tracked.Add(t);
    }

    private static TrackedEnemy TryTrack(Enemy e)
    {
        EnemyType type = e.EnemyType;
        int t = (int)type;
        bool qualifies;
        // A type already rejected returns before any component lookup.
        if (TypeVerdict.TryGetValue(t, out qualifies) && !qualifies)
            return null;

        // The health container sits on the enemy itself or on a child.
        var health = e.GetComponent<EnemyHealthContainer>() ?? e.GetComponentInChildren<EnemyHealthContainer>();
        if (health == null) return null;

        // The first enemy of a type decides for its whole type for the rest of the run, including
        // through that enemy's isBoss flag.
        if (!TypeVerdict.ContainsKey(t))
        {
            string name = type.ToString();
            qualifies = MiniBossRule.Qualifies(t, name, health.isBoss, EliteTypes, _extraNames);
            TypeVerdict[t] = qualifies;
            if (ModConfig.LogEnemyTypes.Value)
                ModLog.Info($"Enemy type {name}: max health {health.MaxHealth:0.#}" +
                            $"{(health.isBoss ? ", end boss" : "")} -> {(qualifies ? "gets a bar" : "no bar")}.");
            if (!qualifies) return null;
        }

        return new TrackedEnemy { Enemy = e, Health = health, Height = HeightOf(e) };
    }

    /// <summary>
    /// Height is the highest top of any skinned mesh above the enemy's root position, clamped to
    /// 1–8. For example, a top at y 3.4 with the root at 0.2 gives 3.2. With no renderers, or none
    /// above the root, it returns 2.
    /// </summary>
    private static float HeightOf(Enemy e)
    {
        try
        {
            var renderers = e.GetComponentsInChildren<SkinnedMeshRenderer>();
            if (renderers == null) return DefaultHeight;
            float baseY = e.transform.position.y;
            float height = 0f;
            for (int i = 0; i < renderers.Length; i++)
            {
                var r = renderers[i];
                if (r == null) continue;
                float h = r.bounds.max.y - baseY;
                if (h > height) height = h;
            }
            return height > 0f ? Mathf.Clamp(height, 1f, 8f) : DefaultHeight;
        }
        catch (Exception ex)
        {
            ModLog.WarnOnce("height", "Could not measure an enemy's height: " + ex.Message);
            return DefaultHeight;
        }
    }
}
