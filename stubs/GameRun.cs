// Part of the stand-in game (Assembly-CSharp.cs): a run as the game's scenes would hold it, built in
// code. The example plays it and the tests use it. All art is blank placeholder sprites.
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A run on a 1920x1080 screen: a main camera at the origin looking along +z, the HUD with the
/// player's health bar, the inactive boss health panel, a network manager that is the server, the
/// run manager with its elite lists, an elite spawner, and one enemy of each kind in front of the
/// camera.
/// </summary>
public sealed class GameRun
{
    private const int UiLayer = 5;

    public Slider PlayerBar { get; private set; }
    public NetworkManager Network { get; private set; }
    public RunManager RunManager { get; private set; }
    /// <summary>A type the run's own configuration lists as elite.</summary>
    public Enemy Listed { get; private set; }
    public Enemy Hoarder { get; private set; }
    /// <summary>A type whose name starts with "Elite".</summary>
    public Enemy Elite { get; private set; }
    public Enemy Common { get; private set; }
    /// <summary>The end boss.</summary>
    public Enemy Boss { get; private set; }

    /// <summary>
    /// Loads the run's scene: the last scene's objects go, those kept across scenes stay.
    /// </summary>
    public static GameRun Build()
    {
        foreach (var go in GameObject.All.Where(o => o.transform.parent is null && !o.KeptAcrossScenes).ToArray())
            Object.Destroy(go);
        Enemy.AllEnemies.Clear();
        Screen.width = 1920;
        Screen.height = 1080;
        new GameObject("Main Camera").AddComponent<Camera>();

        var run = new GameRun { PlayerBar = NewPlayerBar() };
        var panel = Part("BossHealthPanel", null);
        panel.sizeDelta = new Vector2(800f, 40f);
        panel.gameObject.AddComponent<ObjectiveDetailPanel_BossHealth>();
        Art(Part("Bar", panel), "BossBarFill", Image.Type.Filled);
        panel.gameObject.SetActive(false);

        run.Network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        run.Network.IsServer = true;
        run.RunManager = new GameObject("RunManager").AddComponent<RunManager>();
        run.RunManager.Configuration = Elites(EnemyType.Golem, EnemyType.Wraith);
        run.RunManager.verdantMeadowsConfiguration = Elites(EnemyType.Bat);
        run.RunManager.frozenAncientsConfiguration = Elites(EnemyType.Spider);
        run.RunManager.pyrestormPitConfiguration = Elites(EnemyType.Ghoul);
        run.RunManager.astralPlanesConfiguration = Elites(EnemyType.Imp);
        new GameObject("EnemySpawner").AddComponent<EnemySpawner>().transform.position = new Vector3(0f, 0f, 12f);

        run.Listed = AddEnemy(EnemyType.Golem, new Vector3(-6f, 0f, 10f), false);
        run.Hoarder = AddEnemy(EnemyType.Hoarder, new Vector3(-3f, 0f, 10f), false);
        run.Elite = AddEnemy(EnemyType.EliteKnight, new Vector3(0f, 0f, 10f), false);
        run.Common = AddEnemy(EnemyType.Slime, new Vector3(3f, 0f, 10f), false);
        run.Boss = AddEnemy(EnemyType.Lich, new Vector3(6f, 0f, 10f), true);
        return run;
    }

    /// <summary>
    /// An active enemy with 100 of 100 health and a body 2.5 high, added to Enemy.AllEnemies.
    /// </summary>
    public static Enemy AddEnemy(EnemyType type, Vector3 at, bool isBoss)
    {
        var go = new GameObject(type.ToString());
        go.transform.position = at;
        var enemy = go.AddComponent<Enemy>();
        enemy.EnemyType = type;
        var health = go.AddComponent<EnemyHealthContainer>();
        health.isBoss = isBoss;
        health.MaxHealth = 100f;
        health.CurrentHealth = 100f;
        var body = new GameObject("Body");
        body.transform.SetParent(go.transform, false);
        body.AddComponent<SkinnedMeshRenderer>().bounds =
            new Bounds(new Vector3(at.x, at.y + 1.25f, at.z), new Vector3(1f, 2.5f, 1f));
        Enemy.AllEnemies.Add(enemy);
        return enemy;
    }

    /// <summary>The bars on screen: the active objects under the plug-in's canvas; none before it exists.</summary>
    public static RectTransform[] Bars()
    {
        var canvas = Object.FindObjectOfType<Canvas>();
        if (canvas == null) return new RectTransform[0];
        return Enumerable.Range(0, canvas.transform.childCount).Select(i => (RectTransform)canvas.transform.GetChild(i))
            .Where(bar => bar.gameObject.activeSelf).ToArray();
    }

    /// <summary>One elite group per type.</summary>
    private static RunConfiguration Elites(params EnemyType[] types)
    {
        var cfg = new RunConfiguration();
        foreach (var type in types)
        {
            var group = new EliteEnemyConfiguration();
            group.weightedEnemies.Add(new WeightedEnemy { Enemy = type });
            cfg.EliteEnemies.Add(group);
        }
        return cfg;
    }

    /// <summary>
    /// The HUD's health bar, 420x59: a slider with its own animator over Background and
    /// Fill Area/Fill with its caps L and R, plus the health text and an animated shine.
    /// </summary>
    private static Slider NewPlayerBar()
    {
        var display = new GameObject("HUD").AddComponent<PlayerHealthDisplay>();
        var rect = Part("HealthBar", display.transform);
        rect.sizeDelta = new Vector2(420f, 59f);
        var bar = rect.gameObject.AddComponent<Slider>();
        bar.normalizedValue = 1f;
        rect.gameObject.AddComponent<Animator>();
        Art(Part("Background", rect), "HealthBarSlot", Image.Type.Sliced);
        var fill = Part("Fill", Part("Fill Area", rect));
        Art(fill, "HealthBarFill", Image.Type.Filled);
        Art(Part("L", fill), "HealthBarCapL", Image.Type.Simple);
        Art(Part("R", fill), "HealthBarCapR", Image.Type.Simple);
        Part("Text", rect).gameObject.AddComponent<TMP_Text>();
        var shine = Part("Shine", rect);
        Art(shine, "HealthBarShine", Image.Type.Simple);
        shine.gameObject.AddComponent<Animator>();
        display.bar = bar;
        return bar;
    }

    /// <summary>A UI object stretched over its parent.</summary>
    private static RectTransform Part(string name, Transform parent)
    {
        var rect = new GameObject(name) { layer = UiLayer }.AddComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.SetParent(parent, false);
        return rect;
    }

    /// <summary>An image with a blank placeholder sprite of that name.</summary>
    private static void Art(RectTransform at, string sprite, Image.Type type)
    {
        var image = at.gameObject.AddComponent<Image>();
        image.sprite = new Sprite { name = sprite, rect = new Rect(0f, 0f, 64f, 64f), border = new Vector4(8f, 8f, 8f, 8f) };
        image.type = type;
    }
}
