/*
 * Reads the dropRates config string into a table of weight multipliers keyed by pickup, then
 * applies those multipliers to weighted pickup selections. Each entry's name is resolved as an
 * item name first, then as an equipment name, then as a pickup name, and last by matching against
 * English display names. A display-name match rewrites the entry to the internal name and saves it
 * back to the config. The handler is detached during that save so the write does not trigger a
 * second parse. ModifySelector scales the choices held in the table the parse builds, and
 * GetSelector pulls the selection out of the drop table types it knows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RoR2;
using UnityEngine;

namespace ItemBlacklist
{
    public static class DropRate
    {
        /// <summary>
        /// Holds the chance multiplier for each pickup, rebuilt from scratch on every parse.
        /// </summary>
        private static readonly Dictionary<PickupIndex, float> pickupChance = new Dictionary<PickupIndex, float>();

        internal static void DropRates_SettingChanged(object sender, EventArgs e)
        {
            ApplyDropRateConfig();
        }

        public static void ApplyDropRateConfig()
        {
            string[] drops = ItemBlacklist.CreateStringArray(IBConfig.dropRates.Value);

            // Clearing first means entries removed from the config stop affecting drops.
            pickupChance.Clear();
            bool changed = false;
                
            for (int i = 0; i < drops.Length; i++)
            {
                if (!string.IsNullOrEmpty(drops[i]))
                {
                    // "Foo=1.5" splits into ["Foo","1.5"], while "=1.5" becomes a single piece and
                    // "a=b=c" becomes three, and both of those are then rejected as invalid.
                    string[] pair = drops[i].Split('=', StringSplitOptions.RemoveEmptyEntries);

                    // Invariant parsing with thousands allowed reads "1,000" as 1000 whatever the
                    // machine's locale is.
                    if (pair.Length != 2 || !float.TryParse(pair[1], NumberStyles.Float | NumberStyles.AllowThousands, NumberFormatInfo.InvariantInfo, out float chance))
                    {
                        Lanrania.log.warning($"\"{drops[i]}\" is an invalid format");
                        continue;
                    }
                    
                    string nameKey = pair[0];

                    PickupIndex pickup;

                    ItemIndex item = ItemCatalog.FindItemIndex(nameKey);
                    if (item != ItemIndex.None)
                    {
                        pickup = PickupCatalog.FindPickupIndex(item);
                    }
                    else
                    {
                        EquipmentIndex equip = EquipmentCatalog.FindEquipmentIndex(nameKey);
                        if (equip != EquipmentIndex.None)
                        {
                            pickup = PickupCatalog.FindPickupIndex(equip);
                        }
                        else
                        {
                            pickup = PickupCatalog.FindPickupIndex(nameKey);
                            if (pickup == PickupIndex.none)
                            {
                                bool found = false;
                                // Returns the first pickup whose reformatted English name matches,
                                // so the order of the catalog decides between several close names.
                                foreach (var def in PickupCatalog.allPickups)
                                {
                                    if (def.nameToken == null)
                                        continue;

                                    string reformated = ItemBlacklist.ReformatString(Language.GetString(def.nameToken, "en"));

                                    if (ItemBlacklist.ContainsString(reformated, nameKey))
                                    {
                                        pickup = def.pickupIndex;
                                        // Keeps the text after the first dot of the internal name:
                                        // "A.B" gives "B", and a name without a dot is kept whole
                                        // because IndexOf returns -1.
                                        drops[i] = $"{def.internalName.Substring(def.internalName.IndexOf('.') + 1)} = {pair[1]}";
                                        changed = true;
                                        found = true;
                                        break;
                                    }
                                }

                                if (!found)
                                {
                                    Lanrania.log.warning("failed to find a match for " + drops[i]);
                                    continue;
                                }
                            }
                        }
                    }

                    // When two entries resolve to the same pickup, the first one wins and the
                    // later ones are only logged.
                    if (!pickupChance.ContainsKey(pickup))
                    {
                        pickupChance.Add(pickup, chance);
                        Lanrania.log.message($"Found {ItemBlacklist.GetPickupName(pickup)} = {chance}");
                    }
                    else 
                    {
                        Lanrania.log.warning("duplicate " + ItemBlacklist.GetPickupName(pickup) + " from " + drops[i] + ", ignoring");
                    }
                }
            }

            if (changed)
            {
                // Writing Value raises SettingChanged, which would run this method again, so the
                // handler is detached around the write.
                IBConfig.dropRates.SettingChanged -= DropRates_SettingChanged;
                IBConfig.dropRates.Value = string.Join(", ", drops);
                IBConfig.dropRates.SettingChanged += DropRates_SettingChanged;
            }

            if (Run.instance)
            {
                // Every drop table is rebuilt here, so the new multipliers reach its selection.
                PickupDropTable.RegenerateAll(Run.instance);
                Debug.Log("Regenerated drop tables");
            }
        }

        /// <summary>
        /// Returns without touching the selector when no rates are set; otherwise it multiplies the
        /// weight of each matching choice by its chance.
        /// </summary>
        public static void ModifySelector(WeightedSelection<UniquePickup> selector)
        {
            if (pickupChance.Count == 0)
                return;

            if (selector == null)
            {
                Lanrania.log.warning("null selector");
                return;
            }
            
            bool changed = false;
            for (int i = 0; i < selector.Count; i++)
            {
                if (pickupChance.TryGetValue(selector.choices[i].value.pickupIndex, out float chance))
                {
                    // A weight of 2 with a chance of 0.5 becomes 1, and a chance of 0 leaves the
                    // pickup with no weight.
                    selector.choices[i].weight *= chance;
                    changed = true;
                }
            }

            // The total weight is held apart from the individual choices, so it has to be
            // recomputed after they are edited directly.
            if (changed)
                selector.RecalculateTotalWeight();
        }

        /// <summary>
        /// Returns the weighted selection held by each known drop table type, read from
        /// weightedSelection for explicit tables and from selector for the others.
        /// </summary>
        public static WeightedSelection<UniquePickup> GetSelector(PickupDropTable table)
        {
            switch (table)
            {
                case BasicPickupDropTable b:
                    return b.selector;
                case ArenaMonsterItemDropTable a:
                    return a.selector;
                case DoppelgangerDropTable d:
                    return d.selector;
                case ExplicitPickupDropTable e:
                    return e.weightedSelection;
                case FreeChestDropTable f:
                    return f.selector;
            }
            // Other table types give null, and ModifySelector logs a warning and skips them.
            return null;
        }
    }
}
