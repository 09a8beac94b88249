// Stand-in for the RiskOfOptions mod: a plug-in the loader can list, and a settings manager that keeps
// the options and icon registered with it.
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions
{
    [BepInPlugin("com.rune580.riskofoptions", "RiskOfOptions", "2.8.0")]
    public class RiskOfOptionsPlugin : BaseUnityPlugin
    {
    }

    public static class ModSettingsManager
    {
        public static readonly List<BaseOption> options = new();
        public static Sprite icon;
        /// <summary>
        /// Options are only kept in this list, while RiskOfOptions itself builds a settings-menu
        /// control for each.
        /// </summary>
        public static void AddOption(BaseOption option) => options.Add(option);
        public static void SetModIcon(Sprite sprite) => icon = sprite;
    }
}

namespace RiskOfOptions.Options
{
    public abstract class BaseOption
    {
        public ConfigEntryBase entry;
        public string category;
        public string name;
        public bool restartRequired;
    }

    public class StringInputFieldOption : BaseOption
    {
        public StringInputFieldOption(ConfigEntry<string> entry, string category, string name, bool restartRequired)
        {
            this.entry = entry;
            this.category = category;
            this.name = name;
            this.restartRequired = restartRequired;
        }
    }

    public class CheckBoxOption : BaseOption
    {
        public CheckBoxOption(ConfigEntry<bool> entry)
        {
            this.entry = entry;
            category = entry.Definition.Section;
            name = entry.Definition.Key;
        }
    }
}
