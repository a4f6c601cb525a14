// A small working replacement for BepInEx.Core (BepInEx 6), written from the plug-in's calls: the
// plug-in attribute, the BepInEx folder, a console log source and the .cfg settings file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx
{
    /// <summary>Names a plug-in for the host: its GUID (the .cfg file's name), name and version.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    public static class Paths
    {
        /// <summary>The BepInEx folder; the host sets it. Settings files go in its config folder.</summary>
        public static string BepInExRootPath { get; set; } = Path.GetFullPath("BepInEx");
    }
}

namespace BepInEx.Logging
{
    /// <summary>A named log source that writes to the console, as BepInEx's console shows it.</summary>
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName) => _sourceName = sourceName;

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
        public void LogDebug(object data) => Write("Debug", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{_sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// A plug-in's settings file. Each bound entry takes the file's value for its section and key,
    /// else its default, and the file is written back with every bound entry and its description.
    /// </summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<(string, string), string> _fromFile = new();
        private readonly List<ConfigEntryBase> _entries = new();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1].Trim();
                else if (eq > 0 && !line.StartsWith('#')) _fromFile[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            _entries.Add(entry);
            T value = defaultValue;
            // A value that does not parse as T is left out, and the default stands.
            if (_fromFile.TryGetValue((section, key), out string text))
                try { value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            entry.Value = value;
            return entry;
        }

        internal void Save()
        {
            var sb = new StringBuilder();
            foreach (var section in _entries.GroupBy(e => e.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append($"[{section.Key}]\n");
                foreach (var e in section)
                {
                    sb.Append($"\n## {e.Description.Description}\n# Setting type: {e.SettingType.Name}\n# Default value: {Text(e.DefaultValue)}\n");
                    if (e.Description.AcceptableValues != null) sb.Append($"# {e.Description.AcceptableValues.ToDescriptionString()}\n");
                    sb.Append($"{e.Key} = {Text(e.BoxedValue)}\n");
                }
                sb.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, sb.ToString());
        }

        internal static string Text(object value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(ConfigFile file, string section, string key, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file;
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        internal ConfigFile ConfigFile { get; }
        internal string Section { get; }
        internal string Key { get; }
        internal object DefaultValue { get; }
        internal ConfigDescription Description { get; }
        internal abstract Type SettingType { get; }
        internal abstract object BoxedValue { get; }
    }

    /// <summary>One setting. Setting Value clamps it to its range and saves the file.</summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
            : base(file, section, key, defaultValue, description) => _value = defaultValue;

        public T Value
        {
            get => _value;
            set
            {
                _value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
                ConfigFile.Save();
            }
        }

        internal override Type SettingType => typeof(T);
        internal override object BoxedValue => _value;
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        internal string Description { get; }
        internal AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
        internal abstract string ToDescriptionString();
    }

    /// <summary>A value from min to max, both included; one outside is clamped.</summary>
    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _min;
        private readonly T _max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            _min = minValue;
            _max = maxValue;
        }

        internal override object Clamp(object value) =>
            _min.CompareTo(value) > 0 ? _min : _max.CompareTo(value) < 0 ? _max : value;

        internal override string ToDescriptionString() =>
            $"Acceptable value range: From {ConfigFile.Text(_min)} to {ConfigFile.Text(_max)}";
    }
}
