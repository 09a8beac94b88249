using BepInEx.Bootstrap;
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.Options;
using UnityEngine;

namespace Lanrania
{
    /// <summary>
    /// Registers config entries with RiskOfOptions' settings menu; only called while that plug-in is loaded.
    /// </summary>
    public static class RiskofOptions
    {
        public static bool enabled => Chainloader.PluginInfos.ContainsKey("com.rune580.riskofoptions");

        // A blank placeholder icon.
        public static void SetSpriteDefaultIcon() => ModSettingsManager.SetModIcon(new Sprite { name = "DefaultIcon" });

        /// <summary>
        /// The category defaults to the entry's section and a blank name to its key.
        /// </summary>
        public static void AddOption(ConfigEntry<string> entry, string category = null, string name = "", bool restartRequired = false)
            => ModSettingsManager.AddOption(new StringInputFieldOption(entry, category ?? entry.Definition.Section,
                string.IsNullOrEmpty(name) ? entry.Definition.Key : name, restartRequired));

        public static void AddOption(ConfigEntry<bool> entry) => ModSettingsManager.AddOption(new CheckBoxOption(entry));
    }
}
