/*
 * Identifier, name and version constants used by the plugin attribute and Harmony.
 */
namespace ItemBlacklist
{
    public class PluginInfo {
        public const string modGUID = "VelneVex.ItemBlacklist";
        public const string modName = "ItemBlacklist";
        public const string modVersion = "1.1.0";
    }
}
