/*
 * Checks an item blacklist plugin in two ways. One test runs the built Example.dll as a child
 * process in a fresh temp folder, types commands on its standard input, and checks both its output
 * and the config file it writes. The other tests read state exposed by Game: the start log, a
 * Harmony patch on each hooked method, bound config values, and the RiskOfOptions entries.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using CSync.Lib;
using RiskOfOptions;
using RiskOfOptions.Options;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        /// <summary>
        /// The README's start command in a fresh folder, without RiskOfOptions, answering typed lines.
        /// </summary>
        [Fact]
        public void StartCommandAnswersTypedLines()
        {
            // A new folder as working directory means the config file checked at the end is
            // written by this run alone.
            string folder = Directory.CreateTempSubdirectory().FullName;
            ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(System.AppContext.BaseDirectory, "Example.dll"))
            {
                WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true,
            };
            using Process example = Process.Start(start);
            example.StandardInput.Write("blacklist gasoline\nblacklist\nwhitelist nosuchthing\n");
            // Closing input marks the end of the three commands, so ReadToEnd can finish once the
            // process exits.
            example.StandardInput.Close();
            string output = example.StandardOutput.ReadToEnd();
            example.WaitForExit();

            Assert.Contains("Plugin is loaded!", output);
            // Matching "ailed" catches both "Failed" and "failed" in all output printed before the
            // deliberate nosuchthing failure.
            Assert.DoesNotContain("ailed to find", output.Split("Failed to find nosuchthing")[0]);
            Assert.Contains("--- Printing blacklist ---\nGasoline\n57 Leaf Clover", output);
            Assert.Contains("Failed to find nosuchthing", output);
            Assert.Contains("Modify Halcyonite Drop Tables = true", File.ReadAllText(Path.Combine(folder, "BepInEx", "config", "VelneVex.ItemBlacklist.cfg")));
        }

        [Fact]
        public void StartBindsConfigPutsHooksInForceAndRegistersSyncedEntries()
        {
            Assert.Contains("Plugin is loaded!", Game.StartLog);
            Assert.DoesNotContain("[Error", Game.StartLog);
            // Each non-public static Hooks method whose HookAttribute names a type must have patch
            // info on the target method named by that attribute.
            foreach (MethodInfo hook in typeof(ItemBlacklist.Hooks).GetMethods(BindingFlags.NonPublic | BindingFlags.Static))
                if (hook.GetCustomAttribute<Lanrania.HookAttribute>()?.type is System.Type type)
                    Assert.NotNull(Harmony.GetPatchInfo(AccessTools.Method(type, hook.GetCustomAttribute<Lanrania.HookAttribute>().method)));
            Assert.False(RoR2.RuleCatalog.HiddenTestItemsConvar());
            Assert.Contains(ItemBlacklist.ItemBlacklist.Config, ConfigManager.Registered);
            Assert.Equal("Shovel , Key", ItemBlacklist.ItemBlacklist.Config.blacklist.Value);
            Assert.Contains("Print Debug Info = false", Game.ConfigText());
            Assert.Contains("Printer Blacklist = Gasoline, will-o", Game.ConfigText());
        }

        [Fact]
        public void RiskOfOptionsGetsTheSixEntries()
        {
            Game.Output();
            Assert.NotNull(ModSettingsManager.icon);
            Assert.Equal(new[] { "Printer Blacklist", "Pickups", "Items", "Equipments", "Drones", "Modify Halcyonite Drop Tables" },
                ModSettingsManager.options.Select(o => o.name));
            // Only the first three entries' categories are compared.
            Assert.Equal(new[] { "Game", "Game", "Default blacklist" }, ModSettingsManager.options.Take(3).Select(o => o.category));
            // Index 5 is the sixth entry, Modify Halcyonite Drop Tables.
            Assert.IsType<CheckBoxOption>(ModSettingsManager.options[5]);
        }
    }
}
