/*
 * Registers the mod's BepInEx settings: default blacklists for items, equipment and drones, a
 * printer-only blacklist, drop-weight multipliers and a toggle for the Halcyonite and Geode drop
 * tables. DoConfig must run first, because it stores the ConfigFile and binds every entry; it then
 * registers the entries with Risk of Options when that mod is enabled. The entries are exposed as
 * internal statics, and the string ones hold comma-separated names. A console command reloads the
 * stored file from disk.
 */
using BepInEx.Configuration;
using UnityEngine;
using RoR2;
using RoR2.UI;

namespace ItemBlacklist
{
    internal static class IBConfig   
    {
        /// <summary>
        /// Set by DoConfig so that ReloadConfig can reach the file; it stays null until DoConfig
        /// has run.
        /// </summary>
        private static ConfigFile configFile;
        internal static ConfigEntry<string> ibItemDefaults;
        internal static ConfigEntry<string> ibEquipDefaults;
        internal static ConfigEntry<string> drone_defaults;
        internal static ConfigEntry<string> ibPrinterBlacklist;
        internal static ConfigEntry<string> dropRates;
        internal static ConfigEntry<bool> modifyHalcyoniteDropTables;
        internal static void DoConfig(ConfigFile configFile)
        {
            IBConfig.configFile = configFile;
            // Each Bind call returns the entry for its section and key, writing the default value
            // and description into the file when the key is new.
            ibItemDefaults = configFile.Bind("Default blacklist", "Items", "", "Items listed here will be disabled by default.\n" +
                "Case insensitive, partial names allowed, seperated by commas, and engligh only.\n" +
                "If using internal item names they must match fully, use the item_list command to view them.\n" +
                "Example: Old Guillotine, Empathy Cor,gesture, ShieldOnly");

            ibEquipDefaults = configFile.Bind("Default blacklist", "Equipments", "", "Equipments listed here will be disabled by default.\n" +
                "Case insensitive, partial names allowed, seperated by commas, and engligh only.\n" +
                "If using internal equip names they must match fully, use the equipment_list command to view them.");

            drone_defaults = configFile.Bind("Default blacklist", "Drones", "", "Drones listed here will be disabled by default.\n" +
                "Case insensitive, partial names allowed, seperated by commas, and engligh only.\n" +
                "If using internal equip names they must match fully.");

            // Unlike the other blacklists, this entry has a non-empty default, so two names are
            // excluded from printers until the user clears it.
            ibPrinterBlacklist = configFile.Bind("Printer", "Printer Blacklist", "Gasoline, will-o", "Items listed here will only not appear in printers.\n" +
               "Case insensitive, partial names allowed, seperated by commas, and engligh only.\n" +
               "If using internal item names they must match fully, use the item_list command to view them.");


            // Per the description's example, each comma-separated part pairs a name with a
            // multiplier, as in "Saw = 1.1".
            dropRates = configFile.Bind("Drop Rates", "Pickups", "", "Pickups listed here will multiply their drop weight by the listed multipier.\n" +
               "Case insensitive, partial names allowed, seperated by commas, and engligh only.\n" +
               "If using internal item names they must match fully, use the item_list and equipment_list command to view them.\n" +
               "Example: Fuel Cell = 1.5, Saw = 1.1");


            modifyHalcyoniteDropTables = configFile.Bind("Fixes", "Modify Halcyonite Drop Tables", true, "SotS's Halcyonite and Geode drop tables force SotS items, which will cause issues if a high number of them are blacklisted. This fix will modify them to ignore the restrictions");

            // Options registration comes after every Bind, since DoRiskOfOptions reads these
            // fields and would pass nulls otherwise.
            if (Lanrania.RiskofOptions.enabled)
                DoRiskOfOptions();
        }



        internal static void DoRiskOfOptions()
        {
            Lanrania.RiskofOptions.SetSpriteDefaultIcon();

            // These two entries pass extra arguments to AddOption; the other four rely on its
            // defaults.
            Lanrania.RiskofOptions.AddOption(ibPrinterBlacklist, "Game", "", false);
            Lanrania.RiskofOptions.AddOption(dropRates, "Game", "", false);
            Lanrania.RiskofOptions.AddOption(ibItemDefaults);
            Lanrania.RiskofOptions.AddOption(ibEquipDefaults);
            Lanrania.RiskofOptions.AddOption(drone_defaults);
            Lanrania.RiskofOptions.AddOption(modifyHalcyoniteDropTables);
        }


        /// <summary>
        /// Reload rereads values from disk into the entries already bound; it needs DoConfig to
        /// have set configFile first.
        /// </summary>
        [ConCommand(commandName = "itemblacklist_reloadconfig", helpText = "Reloads the config file")]
        static void ReloadConfig(ConCommandArgs args)
        {
            configFile.Reload();
            Debug.Log("ItemBlacklist config reloaded");
        }


    }
}
