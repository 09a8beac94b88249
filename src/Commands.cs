/*
 * Provides four console commands, run on the server, that show or change which pickups can drop.
 * whitelist and blacklist need an active run: with no arguments they log the items, equipment and
 * drones whose availability in the current run matches, and with arguments they look up a name and
 * toggle drops in Run.instance. whitelistprinter and blacklistprinter edit the shared
 * ItemBlacklist.printerBlacklist set instead, so they also work outside a run, and they rebuild
 * the basic drop tables only when a run exists. IsDropableTier keeps items without a droppable
 * tier out of the listings.
 */
using RoR2;
using System.Linq;
using System.Text;
using UnityEngine;

namespace ItemBlacklist
{
    internal static class Commands
    {
        /// <summary>
        /// Turns drops back on for the current run, or lists what can currently drop when called
        /// with no arguments.
        /// </summary>
        [ConCommand(commandName = "whitelist", flags = ConVarFlags.ExecuteOnServer, helpText = "Whitelists a pickup while in run. If no args prints whitelist")]
        private static void CCWhitelist(ConCommandArgs args)
        {
            // The run's available sets are what this command changes, so it stops with an error
            // when no run exists.
            if (!Run.instance)
            {
                Debug.LogError("Must be in a run");
                return;
            }

            if (args.Count == 0)
            {
                Debug.Log("--- Printing whitelist ---");
                foreach (var i in ItemCatalog.allItems)
                {
                    // An item counts as whitelisted when its tier can drop and the run still lists
                    // it as available.
                    if (i.IsDropableTier() && Run.instance.availableItems.Contains(i))
                    {
                        Debug.Log(Language.GetString(ItemCatalog.GetItemDef(i).nameToken));
                    }
                }
                foreach (var i in EquipmentCatalog.allEquipment)
                {
                    if (EquipmentCatalog.GetEquipmentDef(i).canDrop && Run.instance.availableEquipment.Contains(i))
                    {
                        Debug.Log(Language.GetString(EquipmentCatalog.GetEquipmentDef(i).nameToken));
                    }
                }
                // Drones are listed only by their availability in the run, with no droppable check
                // like the one items and equipment get.
                foreach (var i in DroneCatalog.droneDefs)
                {
                    if (Run.instance.availableDrones.Contains(i.droneIndex))
                    {
                        Debug.Log(Language.GetString(i.nameToken));
                    }
                }
                return;
            }

            // Arguments are joined with no separator, so typing Soldier's Syringe as two words
            // searches for "Soldier'sSyringe".
            string args0 = "";
            for (int i = 0; i < args.Count; i++)
                args0 += args[i];

            // Items are searched first and equipment only when no item matched, so a name that
            // matches both only changes items.
            if (ItemBlacklist.GetItemDefs(args0, false).Count() > 0)
            {
                // The lookup runs a second time here to enumerate the matches, and every match is
                // enabled, not just the first.
                foreach (var i in ItemBlacklist.GetItemDefs(args0, false))
                {
                    Run.instance.EnableItemDrop(i.itemIndex);
                    Debug.Log($"<color=green>Enabled: {Language.GetString(i.nameToken)}</color>");
                }
            }
            else if (ItemBlacklist.GetEquipDefs(args0, false).Count() > 0)
            {
                foreach (var i in ItemBlacklist.GetEquipDefs(args0, false))
                {
                    Run.instance.EnableEquipmentDrop(i.equipmentIndex);
                    Debug.Log($"<color=green>Enabled: {Language.GetString(i.nameToken)}</color>");
                }
            }
            else
                Debug.LogError($"Failed to find {args0}");
        }

        [ConCommand(commandName = "blacklist", flags = ConVarFlags.ExecuteOnServer, helpText = "Blacklists a pickup while in run. If no args prints blacklist")]
        private static void CCBlacklist(ConCommandArgs args)
        {
            if (!Run.instance)
            {
                Debug.LogError("Must be in a run");
                return;
            }

            if (args.Count == 0)
            {
                Debug.Log("--- Printing blacklist ---");
                foreach (var i in ItemCatalog.allItems)
                {
                    if (i.IsDropableTier() && !Run.instance.availableItems.Contains(i))
                    {
                        Debug.Log(Language.GetString(ItemCatalog.GetItemDef(i).nameToken));
                    }
                }
                foreach (var i in EquipmentCatalog.allEquipment)
                {
                    if (EquipmentCatalog.GetEquipmentDef(i).canDrop && !Run.instance.availableEquipment.Contains(i))
                    {
                        Debug.Log(Language.GetString(EquipmentCatalog.GetEquipmentDef(i).nameToken));
                    }
                }
                foreach (var i in DroneCatalog.droneDefs)
                {
                    if (!Run.instance.availableDrones.Contains(i.droneIndex))
                    {
                        Debug.Log(Language.GetString(i.nameToken));
                    }
                }
                return;
            }

            string args0 = "";
            for (int i = 0; i < args.Count; i++)
                args0 += args[i];

            // Mirrors the whitelist lookup: items first, then equipment, with every match disabled
            // in the current run.
            if (ItemBlacklist.GetItemDefs(args0, false).Count() > 0)
            {
                foreach (var i in ItemBlacklist.GetItemDefs(args0, false))
                {
                    Run.instance.DisableItemDrop(i.itemIndex);
                    Debug.Log($"<color=green>Disabled: {Language.GetString(i.nameToken)}</color>");
                }
            }
            else if (ItemBlacklist.GetEquipDefs(args0, false).Count() > 0)
            {
                foreach (var i in ItemBlacklist.GetEquipDefs(args0, false))
                {
                    Run.instance.DisableEquipmentDrop(i.equipmentIndex);
                    Debug.Log($"<color=green>Disabled: {Language.GetString(i.nameToken)}</color>");
                }
            }
            else
                Debug.LogError($"Failed to find {args0}");
        }

        /// <summary>
        /// Edits only the shared printer set, so unlike the run commands it needs no active run.
        /// </summary>
        [ConCommand(commandName = "whitelistprinter", flags = ConVarFlags.ExecuteOnServer, helpText = "Whitelists an item for printers. If no args prints whitelist")]
        private static void CCPrinterWhitelist(ConCommandArgs args)
        {
            if (args.Count == 0)
            {
                Debug.Log("--- Printing whitelist ---");
                foreach (var i in ItemCatalog.allItems)
                {
                    // The listing is worked out as every droppable-tier item whose pickup is
                    // missing from the printer set.
                    if (i.IsDropableTier() && !ItemBlacklist.printerBlacklist.Contains(PickupCatalog.FindPickupIndex(i)))
                    {
                        Debug.Log(Language.GetString(ItemCatalog.GetItemDef(i).nameToken));
                    }
                }
                return;
            }

            string args0 = "";
            for (int i = 0; i < args.Count; i++)
                args0 += args[i];

            // Only items are looked up here; equipment names fail with an error.
            if (ItemBlacklist.GetItemDefs(args0, false).Count() == 0)
            {
                Debug.LogError($"Failed to find {args0}");
                return;
            }

            foreach (var i in ItemBlacklist.GetItemDefs(args0, false))
            {
                PickupIndex pickup = PickupCatalog.FindPickupIndex(i.itemIndex);
                // Taking the pickup out of the set is what allows printers to offer it again.
                ItemBlacklist.printerBlacklist.Remove(pickup);
                Debug.Log($"<color=green>Enabled: {Language.GetString(i.nameToken)} for printers</color>");
            }

            // Only tables of type BasicPickupDropTable are rebuilt, so they pick up the changed
            // set, and only while a run exists.
            if (Run.instance)
            {
                foreach (var table in PickupDropTable.instancesList.Where(t => t is BasicPickupDropTable))
                    table.Regenerate(Run.instance);
            }
        }

        [ConCommand(commandName = "blacklistprinter", flags = ConVarFlags.ExecuteOnServer, helpText = "Blacklists an item for printers. If no args prints blacklist")]
        private static void CCPrinterBlacklist(ConCommandArgs args)
        {
            if (args.Count == 0)
            {
                Debug.Log("--- Printing blacklist ---");
                // This listing prints the stored set directly rather than scanning the catalog.
                foreach (var i in ItemBlacklist.printerBlacklist)
                {
                    Debug.Log(Language.GetString(PickupCatalog.GetPickupDef(i).nameToken));
                }
                return;
            }

            string args0 = "";
            for (int i = 0; i < args.Count; i++)
                args0 += args[i];

            if (ItemBlacklist.GetItemDefs(args0, false).Count() == 0)
            {
                Debug.LogError("Failed to find " + args0);
                return;
            }

            foreach (var i in ItemBlacklist.GetItemDefs(args0, false))
            {
                PickupIndex pickup = PickupCatalog.FindPickupIndex(i.itemIndex);
                // The check keeps the same pickup from being added twice when it is blacklisted
                // again.
                if (!ItemBlacklist.printerBlacklist.Contains(pickup))
                {
                    ItemBlacklist.printerBlacklist.Add(pickup);
                }
                Debug.Log("<color=green>Disabled: " + Language.GetString(i.nameToken) + " for printers</color>");
            }

            if (Run.instance)
            {
                foreach (var table in PickupDropTable.instancesList.Where(t => t is BasicPickupDropTable))
                    table.Regenerate(Run.instance);
            }
        }

        /// <summary>
        /// Returns false when the item's tier has no tier definition, because the Unity object
        /// check treats that as false, and otherwise returns the tier's isDroppable flag.
        /// </summary>
        private static bool IsDropableTier(this ItemIndex itemindex)
        {
            var tier = ItemTierCatalog.GetItemTierDef(ItemCatalog.GetItemDef(itemindex).tier);
            return tier && tier.isDroppable;
        }
    }
}
