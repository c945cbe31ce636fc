// Stand-in for BepInEx 5: the plug-in base class and attributes, the config folder, a console
// logger and a settings file that really reads and writes `key = value` lines under [sections].
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess(string ProcessName) : Attribute
    {
        public string ProcessName { get; } = ProcessName;
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
    }

    public static class Paths
    {
        /// <summary>Set by the host: BepInEx/config in the game folder.</summary>
        public static string ConfigPath { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)GetType().GetCustomAttributes(typeof(BepInPlugin), false).Single();
            Info = new PluginInfo { Metadata = metadata };
            Logger = new ManualLogSource(metadata.Name);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public void LogFatal(object data) => Log("Fatal", data);
        public void LogError(object data) => Log("Error", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogDebug(object data) => Log("Debug", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level,-5}:{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here raises no event and writes nothing to the file; in BepInEx the
        /// assignment raises SettingChanged and, with the default SaveOnConfigSet, saves the file.
        /// </summary>
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        private readonly Dictionary<(string Section, string Key), string> _readValues = new();
        private readonly List<(string Section, string Key, string Description, Func<string> Value)> _entries = new();

        public string ConfigFilePath { get; }

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            var section = "";
            foreach (var line in File.Exists(configPath) ? File.ReadAllLines(configPath) : [])
            {
                var text = line.Trim();
                if (text.StartsWith('[') && text.EndsWith(']')) section = text[1..^1];
                else if (!text.StartsWith('#') && text.Contains('='))
                {
                    var parts = text.Split('=', 2);
                    _readValues[(section, parts[0].Trim())] = parts[1].Trim();
                }
            }
            if (saveOnInit) Save();
        }

        /// <summary>
        /// A value already in the file wins over the default; one that does not parse falls back
        /// to the default. The file is saved with the new entry.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (_readValues.TryGetValue((section, key), out var text))
            {
                try
                {
                    entry.Value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true) : (T)Convert.ChangeType(text, typeof(T));
                }
                catch (FormatException) { }
                catch (ArgumentException) { }
            }
            _entries.Add((section, key, description, () => entry.Value.ToString()));
            Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            var lines = new List<string>();
            foreach (var group in _entries.GroupBy(entry => entry.Section))
            {
                lines.Add($"[{group.Key}]");
                foreach (var entry in group)
                {
                    // Only the description is written above each entry, while BepInEx also writes
                    // the setting type and default value as comment lines.
                    lines.AddRange(["", $"## {entry.Description}", $"{entry.Key} = {entry.Value()}"]);
                }
                lines.Add("");
            }
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }
}
