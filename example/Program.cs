using System;
using System.IO;
using BepInEx;
using SpellBrigadeHealthBars.Game;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace SpellBrigadeHealthBars.Example;

/// <summary>
/// Plays the host's part: points BepInEx at its folder, builds a run of the stand-in game, loads the
/// plug-in as the chainloader does and plays about ten seconds of the run, printing the bars on screen
/// once a second.
/// </summary>
public static class Program
{
    private const int FramesPerSecond = 60;

    public static void Main(string[] args)
    {
        string root = Path.GetFullPath(args.Length > 0 ? args[0] : "BepInEx");
        Directory.CreateDirectory(Path.Combine(root, "config"));
        Paths.BepInExRootPath = root;

        var run = GameRun.Build();
        var keyboard = new Keyboard();
        Keyboard.current = keyboard;
        new Plugin().Load();
        var runner = Object.FindObjectOfType<HealthBarsRunner>();

        for (int frame = 1; frame <= 10 * FramesPerSecond; frame++)
        {
            Time.unscaledTime = (float)frame / FramesPerSecond;
            int second = frame / FramesPerSecond;
            bool newSecond = frame % FramesPerSecond == 0;
            if (newSecond)
            {
                // Every enemy loses 7 health a second; the Hoarder dies at 6 s.
                foreach (var enemy in Enemy.AllEnemies)
                    enemy.GetComponent<EnemyHealthContainer>().CurrentHealth -= 7f;
                if (second == 6)
                    run.Hoarder.GetComponent<EnemyHealthContainer>().CurrentHealth = 0f;
            }
            // Ctrl+B halfway through.
            keyboard.leftCtrlKey.isPressed = second == 5;
            keyboard.bKey.wasPressedThisFrame = frame == 5 * FramesPerSecond + 1;
            runner.Update();
            if (newSecond) PrintBars(second);
        }

        runner.OnApplicationQuit();
        Console.WriteLine($"Log file: {Path.Combine(root, Plugin.Name + ".log")}");
    }

    /// <summary>Each bar on screen: position, size, fill and look.</summary>
    private static void PrintBars(int second)
    {
        var bars = GameRun.Bars();
        Console.WriteLine($"{second,2} s: {bars.Length} bar(s)");
        foreach (var bar in bars)
        {
            var slider = bar.GetComponent<Slider>();
            float fill = slider != null ? slider.normalizedValue : ((RectTransform)bar.Find("Track/Fill")).anchorMax.x;
            Console.WriteLine($"      at ({bar.anchoredPosition.x:0},{bar.anchoredPosition.y:0}) " +
                              $"size {bar.sizeDelta.x * bar.localScale.x:0}x{bar.sizeDelta.y * bar.localScale.y:0} " +
                              $"fill {fill:0.00} {(slider != null ? "game look" : "plain look")}");
        }
    }
}
