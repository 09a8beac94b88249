/*
 * Holds the harness every test class shares: the static constructor writes the config, sends
 * console output to a StringWriter and starts the plug-in once. The helpers submit console
 * commands, look up pickups and drop tables, read the config, and rewrite one config line before
 * reloading. Output drains the captured text, so each call returns only what was printed since the
 * previous one. Test parallelization is off for the assembly because all tests share this game and
 * this writer.
 */
using System;
using System.IO;
using BepInEx;
using RoR2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One plug-in start for the whole test run, as the example host does it, with the RiskOfOptions
    /// stand-in loaded first and a config file laid out beforehand; the console's output is kept.
    /// </summary>
    internal static class Game
    {
        private static readonly StringWriter output = new StringWriter();
        public static readonly string StartLog;

        static Game()
        {
            // The config is written before the plug-in starts so that it loads these values; the
            // Drop Rates line holds the bad entries DropTests expects to see reported.
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllText(Path.Combine(Paths.ConfigPath, "VelneVex.ItemBlacklist.cfg"), string.Join("\n",
                "[Blacklist]", "Item Blacklist = Shovel , Key",
                "[Default blacklist]", "Items = Mushroom, guillot, nosuchitem", "Equipments = saw", "Drones = healing",
                "[Drop Rates]", "Pickups = Fuel Cell = 1.5, Syringe = 3, Saw = 2, Knurl = 4, nonsense, a=1=2, nosuch = 2, ChargeCell = 2"));
            // Redirected before Start so that the start log is captured.
            System.Console.SetOut(output);
            Example.Program.Start(true);
            // Drains the buffer, which keeps the start log apart from test output.
            StartLog = Output();
        }

        /// <summary>
        /// What was printed since the last call.
        /// </summary>
        public static string Output()
        {
            string text = output.ToString();
            output.GetStringBuilder().Clear();
            return text;
        }

        public static string Submit(string line)
        {
            // Drained first, so the result holds only what this command printed.
            Output();
            RoR2.Console.SubmitCmd(null, line);
            return Output();
        }

        /// <summary>
        /// Takes an internal item name such as Syringe, not the English one.
        /// </summary>
        public static PickupIndex Pickup(string itemName) => PickupCatalog.FindPickupIndex(ItemCatalog.FindItemIndex(itemName));

        /// <summary>
        /// A missing table gives null; a table of another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public static T Table<T>(string name) where T : PickupDropTable => (T)PickupDropTable.instancesList.Find(t => t.name == name);

        public static string ConfigText() => File.ReadAllText(Path.Combine(Paths.ConfigPath, "VelneVex.ItemBlacklist.cfg"));

        public static void Reload(string key, string value)
        {
            string path = Path.Combine(Paths.ConfigPath, "VelneVex.ItemBlacklist.cfg");
            string[] lines = File.ReadAllLines(path);
            // Matches the key followed by a space and an equals sign at the start of a line, so
            // Items does not match Item Blacklist; a key absent from the file gives -1 and then an
            // IndexOutOfRangeException.
            int i = Array.FindIndex(lines, l => l.StartsWith(key + " ="));
            lines[i] = key + " = " + value;
            File.WriteAllLines(path, lines);
            // The reload command applies the edited line, so Reload of Drones with healing leaves
            // Drones = healing in force.
            Submit("itemblacklist_reloadconfig");
        }
    }
}
