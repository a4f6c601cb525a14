/*
 * BepInEx IL2CPP entry point. Load sets up logging first so that every later step can write its
 * STEP checkpoint, then binds the config that the runner reads, and then adds the runner
 * component.
 */
using BepInEx;
using BepInEx.Unity.IL2CPP;

namespace SpellBrigadeHealthBars;

[BepInPlugin(Guid, Name, Version)]
public class Plugin : BasePlugin
{
    public const string Guid = "com.zalrifen.spellbrigadehealthbars";
    public const string Name = "SpellBrigadeHealthBars";
    public const string Version = "0.1.0";

    public override void Load()
    {
        ModLog.Init(Log);

        ModLog.Step("Load: config");
        ModConfig.Init(Config);

        ModLog.Step("Load: registering HealthBarsRunner");
        AddComponent<SpellBrigadeHealthBars.Game.HealthBarsRunner>();
        ModLog.Step("Load: done");

        string off = ModConfig.Enabled.Value ? "" : " (General.Enabled is off: no bars are drawn)";
        ModLog.Info($"{Name} {Version} loaded{off}.");
    }
}
