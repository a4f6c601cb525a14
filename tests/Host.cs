using System.IO;
using System.Linq;
using BepInEx;
using SpellBrigadeHealthBars.Game;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SpellBrigadeHealthBars.Tests;

/// <summary>
/// The host's part for one test, as the example plays it: a BepInEx folder with the given .cfg
/// text, a run of the stand-in game, the plug-in loaded and frames driven at 60 a second.
/// </summary>
internal sealed class Host
{
    /// <summary>One clock for the whole test session: it only moves on, as the game's does.</summary>
    private static float _clock;

    public Host(string settings = "", string root = null)
    {
        Root = root ?? Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(Root, "config"));
        File.WriteAllText(Path.Combine(Root, "config", Plugin.Guid + ".cfg"), settings);
        Paths.BepInExRootPath = Root;
        Run = GameRun.Build();
        Keyboard.current = Keyboard;
        _clock += 100f;
        new Plugin().Load();
        Runner = Object.FindObjectOfType<HealthBarsRunner>();
    }

    public string Root { get; }
    public GameRun Run { get; }
    public HealthBarsRunner Runner { get; }
    public Keyboard Keyboard { get; } = new();
    public string Log => File.ReadAllText(Path.Combine(Root, "SpellBrigadeHealthBars.log"));

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            _clock += 1f / 60f;
            Time.unscaledTime = _clock;
            Runner.Update();
        }
    }

    /// <summary>One frame with Ctrl+B pressed down.</summary>
    public void PressCtrlB()
    {
        Keyboard.leftCtrlKey.isPressed = Keyboard.bKey.wasPressedThisFrame = true;
        Frames(1);
        Keyboard.leftCtrlKey.isPressed = Keyboard.bKey.wasPressedThisFrame = false;
    }

    public static void SetHealth(Enemy enemy, float health) =>
        enemy.GetComponent<EnemyHealthContainer>().CurrentHealth = health;

    /// <summary>The active bar above the enemy's screen point, or null.</summary>
    public static RectTransform BarOver(Enemy enemy)
    {
        float x = Camera.main.WorldToScreenPoint(enemy.transform.position).x * 1080f / Screen.height;
        return GameRun.Bars().FirstOrDefault(bar => System.Math.Abs(bar.anchoredPosition.x - x) < 0.5f);
    }
}
