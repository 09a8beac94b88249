using System.Linq;
using HarmonyLib;
using BepInEx;
using BepInEx.Logging;
using UnityEngine;
using System.Collections.Generic;
using GameNetcodeStuff;

namespace ItemBlacklist
{
    [BepInPlugin(PluginInfo.modGUID, PluginInfo.modName, PluginInfo.modVersion)]
    [BepInDependency("LethalNetworkAPI", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.sigurd.csync", "5.0.0")]
    public class ItemBlacklist : BaseUnityPlugin
    {
        public static ManualLogSource Logger;
        public static ItemBlacklist Instance;
        internal static ConfigHandler Config;
        private readonly Harmony harmony = new Harmony(PluginInfo.modGUID);

        private void Awake()
        {
            // Only the first plugin instance is kept for starting coroutines and host checks.
            if (Instance == null)
            {
                Instance = this;
            }
            Logger = base.Logger;
            // Messages are created before the config and patches exist, so no pickup is reported
            // before its message is registered.
            ItemBlacklistNetworking.Init();
            Config = new ConfigHandler(base.Config);
            Logger.LogInfo("Plugin is loaded!");
            harmony.PatchAll();
        }

        private System.Collections.IEnumerator WaitForItemSlotAndSend(PlayerControllerB player, GrabbableObject item)
        {
            // Right after GrabItem the item may not be in ItemSlots yet, so the search starts a
            // frame later.
            yield return null; // Wait a frame

            // Try for a few frames in case there's latency
            for(int i = 0; i < 5; i++)
            {
                // Either side can be destroyed between frames; a missing item means nothing is
                // left to report.
                if(player == null || item == null)
                    yield break; // Drop already destroyed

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
                // Reached after about six frames when the item never showed up in a slot, so the
                // host is not asked.
                Logger.LogWarning($"Blacklisted item {item.itemProperties.itemName} " +
                    $" was not found in the player's inventory.");
            }
        }
        
        [HarmonyPatch(typeof(GrabbableObject), "GrabItem")]
        internal class EquipItemPatch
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
                string itemNameOriginal = __instance.name;

                // Only the local list is checked here as a pre-filter; the host repeats the check
                // with its own synced list.
                string[] blacklist = ItemBlacklist.Config.blacklist.Value.Split(',').Select(s =>s.Trim().ToLowerInvariant()).ToArray();

                if (blacklist.Contains(itemName.ToLowerInvariant()))
                {
                    ItemBlacklist.Logger.LogInfo($"Item {itemName} is blacklisted");
                    PlayerControllerB player = __instance.playerHeldBy;
                    if(player == null) return;
                    // Only the client owning the holder reports, otherwise every client seeing the
                    // pickup would send it.
                    if (!player.IsOwner) return;
                    ItemBlacklist.Instance.StartCoroutine(
                        ItemBlacklist.Instance.WaitForItemSlotAndSend(player, __instance));
                }
            }
        }
    }
}
