// Stand-in for the CSync config-sync library: synced entries bound on a config file and a registry of the
// configs shared with clients. In one process the host's value is the local entry's value.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using CSync.Lib;

namespace CSync.Lib
{
    public class SyncedConfig2<T> where T : SyncedConfig2<T>
    {
        public string GUID { get; }
        public SyncedConfig2(string guid) => GUID = guid;
    }

    public class SyncedEntry<T>
    {
        public ConfigEntry<T> Entry { get; }
        public SyncedEntry(ConfigEntry<T> entry) => Entry = entry;
        public T Value => Entry.Value;
    }

    public static class ConfigManager
    {
        public static readonly List<object> Registered = new();
        public static void Register<T>(T config) where T : SyncedConfig2<T> => Registered.Add(config);
    }
}

namespace CSync.Util
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncedEntryFieldAttribute : Attribute
    {
    }
}

namespace CSync.Extensions
{
    public static class SyncedBindingExtensions
    {
        public static SyncedEntry<T> BindSyncedEntry<T>(this ConfigFile cfg, string section, string key, T defaultValue, string description)
            => new SyncedEntry<T>(cfg.Bind(section, key, defaultValue, description));
    }
}
