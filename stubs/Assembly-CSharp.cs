// A plain stand-in for the game's own types (its interop assembly Assembly-CSharp, global namespace):
// the enemies and their health, the run and its elite lists, the elite spawner and the health bar
// displays, holding what the game would set. GameRun.cs builds a run of them.
using UnityEngine;
using UnityEngine.UI;

public enum EnemyType
{
    Slime,
    Bat,
    Snake,
    Exploder,
    Golem,
    Wraith,
    Spider,
    Ghoul,
    Imp,
    HydraHealer,
    Hoarder,
    EliteKnight,
    Lich,
}

public class Enemy : MonoBehaviour
{
    /// <summary>Every enemy of the run, as the game lists them.</summary>
    public static Il2CppSystem.Collections.Generic.List<Enemy> AllEnemies { get; } = new();

    public EnemyType EnemyType { get; set; }
}

public class EnemyHealthContainer : MonoBehaviour
{
    /// <summary>True for the run's end boss.</summary>
    public bool isBoss { get; set; }
    public float MaxHealth { get; set; }
    public float CurrentHealth { get; set; }
}

/// <summary>A network object of which one lives at a time.</summary>
public class NetworkSingleton<T> : MonoBehaviour where T : NetworkSingleton<T>
{
    private static T _instance;

    public NetworkSingleton() => _instance = (T)this;

    /// <summary>The live one; null when there is none.</summary>
    public static T Instance => _instance == null ? null : _instance;
}

/// <summary>The run in progress: its own configuration and those of the four biomes.</summary>
public class RunManager : NetworkSingleton<RunManager>
{
    public RunConfiguration Configuration;
    public RunConfiguration verdantMeadowsConfiguration;
    public RunConfiguration frozenAncientsConfiguration;
    public RunConfiguration pyrestormPitConfiguration;
    public RunConfiguration astralPlanesConfiguration;
}

public class RunConfiguration
{
    public Il2CppSystem.Collections.Generic.List<EliteEnemyConfiguration> EliteEnemies = new();
}

/// <summary>One elite group: the enemy types it may spawn.</summary>
public class EliteEnemyConfiguration
{
    public Il2CppSystem.Collections.Generic.List<WeightedEnemy> weightedEnemies = new();
}

public class WeightedEnemy
{
    public EnemyType Enemy;
}

public class EnemySpawner : MonoBehaviour
{
    /// <summary>Spawns an active enemy of the group's first type at the spawner, into Enemy.AllEnemies.</summary>
    public void SpawnEliteEnemy(EliteEnemyConfiguration elite) =>
        GameRun.AddEnemy(elite.weightedEnemies[0].Enemy, transform.position, false);
}

/// <summary>The player's health bar on the HUD.</summary>
public class PlayerHealthDisplay : MonoBehaviour
{
    public Slider bar;
}

/// <summary>The objective panel that shows the end boss's health.</summary>
public class ObjectiveDetailPanel_BossHealth : MonoBehaviour
{
}
