/*
 * Plugin entry point. Awake wires logging, network messages, both config layers, hooks and a load
 * callback, and applies Harmony patches last. Once the game has loaded, comma-separated name lists
 * from configuration are resolved against the game's catalogs into a printer blacklist and into
 * rule names. Matching reduces names to lowercase letters and digits and accepts an exact internal
 * name or, optionally, a substring of the English name. A GrabItem postfix checks a grabbed item
 * against the synced blacklist and, on the owning client, waits for the item to reach a slot
 * before reporting its network id to the host.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using BepInEx;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.AddressableAssets;
using System.Collections.Generic;
using GameNetcodeStuff;
using Lanrania;
using RoR2;

namespace ItemBlacklist
{
    [BepInPlugin(PluginInfo.modGUID, PluginInfo.modName, PluginInfo.modVersion)]
    [BepInDependency("LethalNetworkAPI", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.sigurd.csync", "5.0.0")]
    public class ItemBlacklist : BaseUnityPlugin
    {
        public static ManualLogSource Logger;
        /// <summary>
        /// Set by the first Awake only, and used by the grab patch to start coroutines.
        /// </summary>
        public static ItemBlacklist Instance;
        internal static ConfigHandler Config;
        private readonly Harmony harmony = new Harmony(PluginInfo.modGUID);
        /// <summary>
        /// Distinct pickup indices, rebuilt from the printer setting on load and whenever that
        /// setting changes.
        /// </summary>
        internal static readonly List<PickupIndex> printerBlacklist = new List<PickupIndex>();
        internal static GameObject buttonPrefab;

        private void Awake()
        {
            // Only the first instance is kept, but a later Awake still reassigns Logger and
            // Config.
            if (Instance == null)
            {
                Instance = this;
            }
            Logger = base.Logger;
            // Creates the message handles that SendItemPickup needs. PatchAll runs last, so no
            // grab postfix can fire before these handles and Config exist.
            ItemBlacklistNetworking.Init();
            // ConfigHandler and IBConfig both bind entries into the same BepInEx config file.
            Config = new ConfigHandler(base.Config);
            IBConfig.DoConfig(base.Config);
            HookManager.ApplyHooks(typeof(ItemBlacklist).Assembly);
            RoR2Application.onLoad += OnGameLoaded;
            Logger.LogInfo("Plugin is loaded!");
            harmony.PatchAll();
        }

        /// <summary>
        /// Names only resolve once the catalogs exist, so the printer list, the button and the drop
        /// rates wait for the game to load.
        /// </summary>
        private static void OnGameLoaded()
        {
            // WaitForCompletion blocks until the addressable asset has loaded.
            buttonPrefab = Addressables.LoadAssetAsync<GameObject>("UI/GenericButton.prefab").WaitForCompletion();
            // Runs once now, then again from the SettingChanged subscription on the next line.
            LoadPrinterBlacklist(null, EventArgs.Empty);
            IBConfig.ibPrinterBlacklist.SettingChanged += LoadPrinterBlacklist;
            DropRate.ApplyDropRateConfig();
            IBConfig.dropRates.SettingChanged += DropRate.DropRates_SettingChanged;
        }

        private static void LoadPrinterBlacklist(object sender, EventArgs e)
        {
            // One name can match several defs by English-name substring, and several names can hit
            // the same def, so Contains keeps each pickup once.
            printerBlacklist.Clear();
            foreach (PickupIndex pickup in CreateStringArray(IBConfig.ibPrinterBlacklist.Value)
                .SelectMany(name => GetItemDefs(name, false)).Select(def => PickupCatalog.FindPickupIndex(def.itemIndex)))
                if (!printerBlacklist.Contains(pickup))
                    printerBlacklist.Add(pickup);
            // During an active run, drop tables built earlier are regenerated after the list
            // changes.
            if (Run.instance)
                PickupDropTable.RegenerateAll(Run.instance);
        }

        /// <summary>
        /// Splits a comma separated list with all whitespace dropped, so "Fuel Cell = 1.5" reads as
        /// "FuelCell=1.5".
        /// </summary>
        public static string[] CreateStringArray(string list) => Regex.Replace(list, @"\s", "").Split(',', StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// Lower case letters and digits only, so case, spaces and punctuation don't count in a match.
        /// </summary>
        public static string ReformatString(string text) => new string(text.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());

        /// <summary>
        /// Only part is normalized here, so reformatted must already be normalized. Example:
        /// "fuelcell" contains ReformatString("Fuel-Cell"), which is "fuelcell".
        /// </summary>
        public static bool ContainsString(string reformatted, string part) => reformatted.Contains(ReformatString(part));

        /// <summary>
        /// Items whose internal name is the whole name, or, unless exactOnly, whose English name
        /// contains it.
        /// </summary>
        public static IEnumerable<ItemDef> GetItemDefs(string name, bool exactOnly) => FindDefs(ItemCatalog.allItemDefs, name, exactOnly, d => d.nameToken);

        /// <summary>
        /// Applies the same matching rule as GetItemDefs, over the equipment catalog.
        /// </summary>
        public static IEnumerable<EquipmentDef> GetEquipDefs(string name, bool exactOnly) => FindDefs(EquipmentCatalog.equipmentDefs, name, exactOnly, d => d.nameToken);

        /// <summary>
        /// Both sides are normalized, so "fuel cell" exactly matches the internal name "FuelCell".
        /// With exactOnly false, "cell" also picks any def whose English name contains "cell".
        /// </summary>
        private static IEnumerable<T> FindDefs<T>(IEnumerable<T> defs, string name, bool exactOnly, Func<T, string> nameToken) where T : UnityEngine.Object
            => defs.Where(d => ReformatString(d.name) == ReformatString(name) ||
                (!exactOnly && ContainsString(ReformatString(Language.GetString(nameToken(d), "en")), name)));

        /// <summary>
        /// Returns the English display name, looked up through the pickup's def.
        /// </summary>
        public static string GetPickupName(PickupIndex pickup) => Language.GetString(PickupCatalog.GetPickupDef(pickup).nameToken, "en");

        /// <summary>
        /// The rule names of the pickups in the "Default blacklist" lists.
        /// </summary>
        public static IEnumerable<string> BuildItemRules()
            => CreateStringArray(IBConfig.ibItemDefaults.Value).SelectMany(name => GetItemDefs(name, false)).Select(def => "Items." + def.name);

        /// <summary>
        /// Produces rule names such as "Equipment." plus the internal name of each matched
        /// equipment def.
        /// </summary>
        public static IEnumerable<string> BuildEquipRules()
            => CreateStringArray(IBConfig.ibEquipDefaults.Value).SelectMany(name => GetEquipDefs(name, false)).Select(def => "Equipment." + def.name);

        public static IEnumerable<string> BuildDroneRules()
            => CreateStringArray(IBConfig.drone_defaults.Value).SelectMany(name => FindDefs(DroneCatalog.droneDefs, name, false, d => d.nameToken)).Select(def => "Drones." + def.name);

        /// <summary>
        /// Writes the local user's Off votes back into the "Default blacklist" lists by internal name,
        /// so the next sign-in gives the same ballot.
        /// </summary>
        public static void SaveFromVotes()
        {
            // Takes the cached ballot of the first local user, which is indexed by each rule's
            // globalIndex below.
            PreGameRuleVoteController.Vote[] ballot = PreGameRuleVoteController.LocalUserBallotPersistenceManager.votesCache[LocalUserManager.GetFirstLocalUser()];
            // Collects the global names, such as "Items.X", of rules whose vote has choiceValue 1.
            string[] off = RuleCatalog.allRuleDefs.Where(rule => ballot[rule.globalIndex].choiceValue == 1).Select(rule => rule.globalName).ToArray();
            // Each list keeps only the names carrying its own prefix, with that prefix removed.
            IBConfig.ibItemDefaults.Value = RuleNames(off, "Items.");
            IBConfig.ibEquipDefaults.Value = RuleNames(off, "Equipment.");
            IBConfig.drone_defaults.Value = RuleNames(off, "Drones.");
        }

        /// <summary>
        /// For example, ["Items.A", "Equipment.B"] with prefix "Items." gives "A". The ", "
        /// separator is what CreateStringArray splits back apart.
        /// </summary>
        private static string RuleNames(string[] rules, string prefix)
            => string.Join(", ", rules.Where(rule => rule.StartsWith(prefix)).Select(rule => rule.Substring(prefix.Length)));

        /// <summary>
        /// Waits one frame, then makes up to five checks a frame apart. It stops quietly if the
        /// player or item is gone, and warns if the last check still finds no slot.
        /// </summary>
        private System.Collections.IEnumerator WaitForItemSlotAndSend(PlayerControllerB player, GrabbableObject item)
        {
            yield return null; // Wait a frame

            // Try for a few frames in case there's latency
            for(int i = 0; i < 5; i++)
            {
                if(player == null || item == null)
                    yield break; // Drop already destroyed

                // Once the item sits in a slot, its id is sent, and the host re-validates it
                // before anything is destroyed.
                int slot = System.Array.IndexOf(player.ItemSlots, item);
                if(slot >= 0)
                {
                    ItemBlacklistNetworking.SendItemPickup(item.NetworkObjectId);
                    yield break;
                }

                yield return null; // Wait another frame
            }
            
            if(item != null)
            {
                Logger.LogWarning($"Blacklisted item {item.itemProperties.itemName} " +
                    $" was not found in the player's inventory.");
            }
        }
        
        [HarmonyPatch(typeof(GrabbableObject), "GrabItem")]
        internal class GrabItemPatch
        {
            [HarmonyPostfix]
            static void Postfix(GrabbableObject __instance)
            {
                if(__instance == null || __instance.itemProperties == null) return;

                if (ItemBlacklist.Config.debugMode.Value)
                {
                    ItemBlacklist.Logger.LogInfo($"Detected item. itemName: {__instance.itemProperties.itemName}");
                }

                string itemName = __instance.itemProperties.itemName;

                // The synced value is split on every grab, so changes apply at once. Example: "
                // Key, Airhorn" gives ["key", "airhorn"].
                string[] blacklist = ItemBlacklist.Config.blacklist.Value.Split(',').Select(s =>s.Trim().ToLowerInvariant()).ToArray();

                // Whole-name match after lower-casing, unlike the substring matching in FindDefs.
                if (blacklist.Contains(itemName.ToLowerInvariant()))
                {
                    ItemBlacklist.Logger.LogInfo($"Item {itemName} is blacklisted");
                    PlayerControllerB player = __instance.playerHeldBy;
                    if(player == null) return;
                    // Only the client that owns the holding player continues, so other clients
                    // running this postfix send nothing.
                    if (!player.IsOwner) return;
                    ItemBlacklist.Instance.StartCoroutine(
                        ItemBlacklist.Instance.WaitForItemSlotAndSend(player, __instance));
                }
            }
        }
    }
}
