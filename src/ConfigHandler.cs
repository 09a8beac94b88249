/*
 * Declares two settings bound to the given config file: an item blacklist that CSync keeps in step
 * across players, and a local switch for debug logging. The instance then registers itself with
 * the config manager.
 */
using BepInEx;
using BepInEx.Logging;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using CSync.Lib;
using CSync.Util;
using CSync.Extensions;

namespace ItemBlacklist
{
    public class ConfigHandler : SyncedConfig2<ConfigHandler>
    {
        [SyncedEntryField] public SyncedEntry<string> blacklist;
        public ConfigEntry<bool> debugMode;

        public ConfigHandler(ConfigFile cfg) : base("VelneVex.ItemBlacklist")
        {
            // Entries are later split on commas, trimmed and matched against an item's itemName
            // without regard to case.
            blacklist = cfg.BindSyncedEntry("Blacklist",
                "Item Blacklist",
                "",
                "Comma seperated list of items to be blacklisted. When picked up, they are destroyed immediately.");
            debugMode = cfg.Bind("Debugging", 
                "Print Debug Info",
                false,
                "If true, prints debug info into the log, such as the name of the item you last picked up.");

            ConfigManager.Register(this);
        }
    }
}
