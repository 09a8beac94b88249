// Stand-in for the BepInEx mod loader (with .Configuration, .Logging and .Bootstrap): plug-in metadata,
// the loader's plug-in list, a config file written and re-read from BepInEx/config, and log sources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The Version argument is dropped here, while BepInEx's BepInPlugin also keeps it as a
        /// Version property.
        /// </summary>
        public string GUID { get; }
        public string Name { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        /// <summary>
        /// Both constructors ignore their arguments, so no load order or missing-dependency check
        /// follows from them, unlike BepInEx's chainloader.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
        public BepInDependency(string DependencyGUID, string MinimumDependencyVersion) { }
    }

    public static class Paths
    {
        /// <summary>
        /// Based on the working directory, whereas BepInEx puts the config folder under its own
        /// root inside the game folder.
        /// </summary>
        public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        // The loader reads the plug-in's metadata, gives it a log source and a config file named after its
        // GUID, and lists it as loaded.
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = BepInEx.Logging.Logger.CreateLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
            Bootstrap.Chainloader.PluginInfos[info.GUID] = this;
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>
        /// Each GUID maps to the plug-in object itself, where BepInEx's values are PluginInfo
        /// records.
        /// </summary>
        public static readonly Dictionary<string, BaseUnityPlugin> PluginInfos = new();
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; protected set; }
        public string Description { get; protected set; }
        public abstract object BoxedValue { get; set; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile file;
        private T value;
        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
        {
            this.file = file;
            Definition = new ConfigDefinition(section, key);
            Description = description;
            value = defaultValue;
        }

        // A changed value is saved and announced, as BepInEx does.
        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value))
                    return;
                this.value = value;
                file.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly List<ConfigEntryBase> entries = new();
        private Dictionary<string, string> stored = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            // saveOnInit is ignored and the file is only read; BepInEx writes the file at once
            // when that flag is true.
            path = configPath;
            Read();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // A second Bind of the same section and key adds another entry, where BepInEx hands
            // back the entry already bound.
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            entries.Add(entry);
            if (stored.TryGetValue(section + "/" + key, out string text))
                entry.BoxedValue = Parse(text, typeof(T));
            Save();
            return entry;
        }

        // Re-reads the file; each entry whose value changed raises SettingChanged.
        public void Reload()
        {
            Read();
            foreach (ConfigEntryBase entry in entries.ToArray())
                if (stored.TryGetValue(entry.Definition.Section + "/" + entry.Definition.Key, out string text))
                    entry.BoxedValue = Parse(text, entry.BoxedValue.GetType());
            Save();
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using StreamWriter w = new StreamWriter(path);
            foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Definition.Section))
            {
                w.WriteLine($"[{section.Key}]\n");
                foreach (ConfigEntryBase e in section)
                {
                    foreach (string line in e.Description.Split('\n'))
                        w.WriteLine("## " + line);
                    w.WriteLine($"{e.Definition.Key} = {Format(e.BoxedValue)}\n");
                }
            }
        }

        private void Read()
        {
            stored = new Dictionary<string, string>();
            if (!File.Exists(path))
                return;
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains('='))
                    stored[section + "/" + line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        private static string Format(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
        /// <summary>
        /// Convert.ChangeType throws for enum types, which BepInEx's TOML converter reads by name.
        /// </summary>
        private static object Parse(string text, Type type) => Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }
}

namespace BepInEx.Logging
{
    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }

    // Writes each line to the console as "[Level  :Source] message".
    public class ManualLogSource
    {
        private readonly string sourceName;
        public ManualLogSource(string sourceName) => this.sourceName = sourceName;

        private void Log(string level, object data) => System.Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
        public void LogInfo(object data) => Log("Info", data);
        public void LogMessage(object data) => Log("Message", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        public void LogDebug(object data) => Log("Debug", data);
    }
}
