// A small working replacement for BepInEx.Unity.IL2CPP (BepInEx 6): the base class the host loads a
// plug-in through, with its log source, its settings file and AddComponent.
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Unity.IL2CPP;

/// <summary>
/// What the host creates and then calls Load on. Log and Config are named from the plug-in's
/// BepInPlugin attribute; Config is the file config/&lt;GUID&gt;.cfg in the BepInEx folder.
/// </summary>
public abstract class BasePlugin
{
    protected BasePlugin()
    {
        var info = GetType().GetCustomAttribute<BepInPlugin>();
        Log = new ManualLogSource(info.Name);
        Config = new ConfigFile(Path.Combine(Paths.BepInExRootPath, "config", info.GUID + ".cfg"));
    }

    public ManualLogSource Log { get; }
    public ConfigFile Config { get; }

    public abstract void Load();

    /// <summary>A new GameObject, kept across scenes, with a T on it.</summary>
    public T AddComponent<T>() where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        Object.DontDestroyOnLoad(go);
        return go.AddComponent<T>();
    }
}
