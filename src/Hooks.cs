/*
 * Changes how Risk of Rain 2 handles blacklisted items, equipment and drones, using method detours
 * and IL patches. Drop tables are filtered after they build their selections, so printers,
 * explicit boss tables and crafting never hand out a pickup that the run has disabled. Empty
 * explicit tables yield PickupIndex.none, which the boss and Trophy Hunter paths then handle.
 * Run's enable and disable methods are patched so the run's item and equipment masks follow the
 * drop lists. A lobby ballot is seeded from the blacklist at sign-in, and the rule grid UI is
 * rescaled and given a save button.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;
using RoR2;
using RoR2.Networking;
using RoR2.UI;
using Chat = RoR2.Chat;
using Lanrania;
using static ItemBlacklist.IBConfig;
using static Lanrania.HookManager;
using Reflection = System.Reflection;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using TMPro;

namespace ItemBlacklist
{
    /// <summary>
    /// Marked with Hook so HookManager can find both the attributed methods below and the Apply
    /// entry point.
    /// </summary>
    [Hook]
    internal static class Hooks
    {
        /// <summary>
        /// Registers the hooks that depend on config values. The drop-rate hooks are installed only
        /// while dropRates holds non-whitespace text, and the Halcyonite IL patch follows
        /// modifyHalcyoniteDropTables.
        /// </summary>
        [Hook]
        private static void Apply()
        {
            ConfigEnabled<string> rates_enabled = (v) => !(string.IsNullOrWhiteSpace(v));
            HookConfig(dropRates, rates_enabled, typeof(DoppelgangerDropTable), "GenerateWeightedSelection", new Action<Action<PickupDropTable>, PickupDropTable>(Modify_On_PickupDropTable_GenerateWeightedSelection));
            HookConfig(dropRates, rates_enabled, typeof(ExplicitPickupDropTable), "GenerateWeightedSelection", new Action<Action<PickupDropTable>, PickupDropTable>(Modify_On_PickupDropTable_GenerateWeightedSelection));
            HookConfig(dropRates, rates_enabled, typeof(ArenaMonsterItemDropTable), "GenerateWeightedSelection", new Action<Action<PickupDropTable, Run>, PickupDropTable, Run>(ModifyRun_On_PickupDropTable_GenerateWeightedSelection));
            HookConfig(dropRates, rates_enabled, typeof(BasicPickupDropTable), "GenerateWeightedSelection", new Action<Action<PickupDropTable, Run>, PickupDropTable, Run>(ModifyRun_On_PickupDropTable_GenerateWeightedSelection));
            // FreeChestDropTable rebuilds its selection in RebuildSelection rather than
            // GenerateWeightedSelection, so the same post-processing is attached there.
            HookConfig(dropRates, rates_enabled, typeof(FreeChestDropTable), "RebuildSelection", new Action<Action<PickupDropTable>, PickupDropTable>(Modify_On_PickupDropTable_GenerateWeightedSelection));
            HookConfig(modifyHalcyoniteDropTables, typeof(HalcyoniteShrineInteractable), "DropRewards", new Action<ILContext>(ModifyDropTable_IL_HalcyoniteShrineInteractable_DropRewards));
            // Replaces the convar query with one that always returns false.
            Hook(new Func<bool>(RuleCatalog.HiddenTestItemsConvar), new Func<bool>(() => false));
        }

        [Hook(typeof(PreGameRuleVoteController.LocalUserBallotPersistenceManager), "OnLocalUserSignIn")]
        private static void SignedIn_On_LocalUserBallotPersistenceManager_OnLocalUserSignIn(Action<LocalUser> orig, LocalUser localUser)
        {
            // The original runs first so that the votesCache entry written below replaces whatever
            // it loaded for this user.
            orig(localUser);

            // Starts from a fresh ballot, so any vote not set in the loop keeps the default from
            // CreateBallot.
            PreGameRuleVoteController.Vote[] ballot = PreGameRuleVoteController.CreateBallot();

            foreach (string ruleRef in ItemBlacklist.BuildItemRules().Concat(ItemBlacklist.BuildEquipRules()).Concat(ItemBlacklist.BuildDroneRules()))
            {
                RuleDef rule = RuleCatalog.FindRuleDef(ruleRef);

                // Rule names from the blacklist that are not in the catalog are skipped rather
                // than indexing the ballot.
                if (rule != null)
                    ballot[rule.globalIndex].choiceValue = 1;
            }

            PreGameRuleVoteController.LocalUserBallotPersistenceManager.votesCache[localUser] = ballot;
        }

        /// <summary>
        /// Reuses the item's pickup token as the tooltip body for both choices and tints their
        /// names with the tier's dark colour.
        /// </summary>
        [Hook(typeof(RuleDef),nameof(RuleDef.FromItem))]
        private static RuleDef FixItemRules_On_RuleDef_FromItem(Func<ItemIndex, RuleDef> orig, ItemIndex itemIndex)
        {
            RuleDef ruleDef = orig(itemIndex);
            ItemDef itemDef = ItemCatalog.GetItemDef(itemIndex);
            string description = itemDef.pickupToken;
            ItemTierDef tierDef = ItemTierCatalog.GetItemTierDef(itemDef.tier);
            // Items whose tier has no ItemTierDef fall back to the Tier1Item colour.
            Color tierColor = ColorCatalog.GetColor(tierDef ? tierDef.darkColorIndex : ColorCatalog.ColorIndex.Tier1Item);

            // Item rules whose tier is missing or not droppable are hidden from the lobby display.
            if (!tierDef || !tierDef.isDroppable) // void/RoR2 _DisplaySettings doesn't clean this up, and base game void items do not hide
                ruleDef.hideLobbyDisplay = true;


            RuleChoiceDef on = ruleDef.FindChoice("On");
            on.tooltipBodyToken = description;
            on.tooltipNameColor = tierColor;

            RuleChoiceDef off = ruleDef.FindChoice("Off");
            off.tooltipBodyToken = description;
            off.tooltipNameColor = tierColor;
            return ruleDef;
        }
        /// <summary>
        /// Same tooltip setup as for items, but the colour comes from the equipment's own colour
        /// index scaled by 0.75 per channel. For example, a pure white (1,1,1) becomes
        /// (0.75,0.75,0.75), and alpha is scaled the same way.
        /// </summary>
        [Hook(typeof(RuleDef), nameof(RuleDef.FromEquipment))]
        private static RuleDef FixEquipRules_On_RuleDef_FromEquipment(Func<EquipmentIndex, RuleDef> orig, EquipmentIndex equipIndex)
        {
            RuleDef ruleDef = orig(equipIndex);
            EquipmentDef def = EquipmentCatalog.GetEquipmentDef(equipIndex);
            string description = def.pickupToken;
            Color equipColor = ColorCatalog.GetColor(def.colorIndex) * new Color(0.75f, 0.75f, 0.75f);

            RuleChoiceDef on = ruleDef.FindChoice("On");
            on.tooltipBodyToken = description;
            on.tooltipNameColor = equipColor;

            RuleChoiceDef off = ruleDef.FindChoice("Off");
            off.spritePath = "Textures/MiscIcons/texUnlockIcon"; // base game 1s/0s sprites are iconified
            off.tooltipBodyToken = description;
            off.tooltipNameColor = equipColor;
            return ruleDef;
        }

        /// <summary>
        /// Drones with no DroneDef keep the rule exactly as the original built it.
        /// </summary>
        [Hook(typeof(RuleDef), nameof(RuleDef.FromDrone))]
        private static RuleDef FixRules_On_RuleDef_FromDrone(Func<DroneIndex, RuleDef> orig, DroneIndex index)
        {
            RuleDef ruleDef = orig(index);
            DroneDef def = DroneCatalog.GetDroneDef(index);


            if (def == null)
                return ruleDef;

            string description = def.pickupToken;
            ItemTierDef tierDef = ItemTierCatalog.GetItemTierDef(def.tier);
            // Uses the tier's dark colour when the tier resolves, otherwise the drone's own color
            // field.
            Color droneColor = ColorCatalog.GetColor(tierDef ? tierDef.darkColorIndex : def.color);


            RuleChoiceDef on = ruleDef.FindChoice("On");
            on.tooltipBodyToken = description;
            on.tooltipNameColor = droneColor;

            RuleChoiceDef off = ruleDef.FindChoice("Off");
            off.spritePath = "Textures/MiscIcons/texUnlockIcon"; // base game 1s/0s sprites are iconified
            off.tooltipBodyToken = description;
            off.tooltipNameColor = droneColor;
            return ruleDef;
        }
        #region Printer Blacklist
        /// <summary>
        /// Only tables whose asset name starts with "dtDuplicator" are filtered. The loop walks
        /// backward so that RemoveChoice does not shift entries that have not been checked yet.
        /// </summary>
        [Hook(typeof(BasicPickupDropTable), "GenerateWeightedSelection")]
        private static void FilterPrinters_On_BasicPickupDropTable_GenerateWeightedSelection(Action<BasicPickupDropTable, Run> orig, BasicPickupDropTable self, Run run)
        {
            orig(self, run);
            if (ItemBlacklist.printerBlacklist.Count > 0 && self.name.StartsWith("dtDuplicator"))
                for (int i = self.selector.Count - 1; i >= 0; i--)
                    if (ItemBlacklist.printerBlacklist.Contains(self.selector.choices[i].value.pickupIndex))
                        self.selector.RemoveChoice(i);
        }
        #endregion

        #region Banned Explicit Drop Fix
        /// <summary>
        /// Strips explicit entries that IsExplicitPickupAvailable rejects after the original has
        /// filled weightedSelection, which can leave the selection empty.
        /// </summary>
        [Hook(typeof(ExplicitPickupDropTable), "GenerateWeightedSelection")]
        private static void FilterExplicit_On_ExplicitPickupDropTable_GenerateWeightedSelection(Action<ExplicitPickupDropTable> orig, ExplicitPickupDropTable self)
        {
            orig(self);

            for (int i = self.weightedSelection.Count - 1; i >= 0; i--)
                if (!IsExplicitPickupAvailable(self.weightedSelection.choices[i].value.pickupIndex))
                    self.weightedSelection.RemoveChoice(i);
        }

        /// <summary>
        /// Both passes run before the original drops rewards. Explicit tables that filtered down to
        /// nothing are removed outright, and individual known boss drops that are unavailable are
        /// removed too.
        /// </summary>
        [Hook(typeof(BossGroup), "DropRewards")]
        private static void Blacklist_On_BossGroup_DropRewards(Action<BossGroup> orig, BossGroup self)
        {
            //fallback if boss drops pulled from nowhere
            if (self.bossDropTables != null)
                for (int i = self.bossDropTables.Count - 1; i >= 0; i--)
                    if (self.bossDropTables[i] is ExplicitPickupDropTable table && table.weightedSelection.Count == 0)
                        self.bossDropTables.RemoveAt(i);

            //better fallback if known drops
            if (self.bossDrops != null)
                for (int i = self.bossDrops.Count - 1; i >= 0; i--)
                    if (!IsExplicitPickupAvailable(self.bossDrops[i].pickupIndex))
                        self.bossDrops.RemoveAt(i);

            orig(self);
        }
        /*
         * If boss drop is banned, instead give an item from the boss pool 
         */
        [Hook(typeof(EquipmentSlot), "FireBossHunter")]
        private static void ReplaceHunterReward_IL_EquipmentSlot_FireBossHunter(ILContext il)
        {
            // Patches the spot right after the GeneratePickup call, where the UniquePickup result
            // is still on the stack.
            ILCursor c = new ILCursor(il);
            if (c.TryGotoNext(MoveType.After,
                x => x.MatchCallOrCallvirt<PickupDropTable>(nameof(PickupDropTable.GeneratePickup))))
            {
                // Pushes this EquipmentSlot so the delegate can use its rng. The delegate takes
                // the pickup and returns a replacement in its place.
                c.Emit(OpCodes.Ldarg_0);
                c.EmitDelegate((UniquePickup pickup, EquipmentSlot self) =>
                {
                    // A none result is what MuteEmptyExplicit returns for an emptied explicit
                    // table.
                    if (pickup.pickupIndex != PickupIndex.none)
                        return pickup;
                    else
                    {
                        // Loads the drop table asset by its address key and blocks until it is
                        // ready. If that table also yields none, a ShinyPearl pickup is returned
                        // instead.
                        BasicPickupDropTable bossDrops = Addressables.LoadAssetAsync<BasicPickupDropTable>("e8e31c877dc522b4b98af0137822dd9b").WaitForCompletion();
                        Lanrania.log.info("Replacing banned boss drop with a random boss item");
                        UniquePickup newPickup = bossDrops.GeneratePickup(self.rng);

                        if (newPickup.pickupIndex != PickupIndex.none)
                            return newPickup;
                        else
                        {
                            Lanrania.log.info("No boss pickup found, dropping pearl instead");
                            return new UniquePickup(PickupCatalog.FindPickupIndex(RoR2Content.Items.ShinyPearl.itemIndex));
                        }
                    }
                });
            }
            else
                Lanrania.log.LogErrorCaller(c, "Failed to find GenerateDrop");
        }

        /// <summary>
        /// Returns false for unknown pickup indices. Outside a run, or when the run lists the
        /// pickup as available, it returns true. Otherwise a pickup counts as blacklisted only if
        /// it is an item or equipment with a catalog rule and is either unlocked by some user or
        /// has no unlockable.
        /// </summary>
        private static bool IsExplicitPickupAvailable(PickupIndex pickupIndex)
        {
            PickupDef pickupDef = PickupCatalog.GetPickupDef(pickupIndex);

            if (pickupDef == null)
                return false;

            // Once past this check, Run.instance is known to exist, which the unlockable test
            // below depends on.
            if (!Run.instance || Run.instance.IsPickupAvailable(pickupIndex))
                return true;

            //Ignore Unlock and Config checks on items/equipment
            if ((pickupDef.itemIndex != ItemIndex.None && RuleCatalog.FindRuleDef($"Items.{ItemCatalog.GetItemDef(pickupDef.itemIndex).name}") == null) ||
                (pickupDef.equipmentIndex != EquipmentIndex.None && RuleCatalog.FindRuleDef($"Equipment.{EquipmentCatalog.GetEquipmentDef(pickupDef.equipmentIndex).name}") == null))
                return true;

            //Ignore track unlocked
            if (pickupDef.unlockableDef && !Run.instance.unlockablesUnlockedByAnyUser.Contains(pickupDef.unlockableDef))
                return true;

            return false;
        }

        /// <summary>
        /// An explicit table emptied by the filter returns PickupIndex.none without calling the
        /// original, so callers can detect it and substitute a pickup.
        /// </summary>
        [Hook(typeof(PickupDropTable), nameof(PickupDropTable.GeneratePickup))]
        private static UniquePickup MuteEmptyExplicit_On_PickupDropTable_GeneratePickup(Func<PickupDropTable, Xoroshiro128Plus, UniquePickup> orig, PickupDropTable self, Xoroshiro128Plus rng)
        {
            if (self is ExplicitPickupDropTable table && table.weightedSelection.Count == 0)
                return new UniquePickup(PickupIndex.none);
            else
                return orig(self, rng);
        }


        /// <summary>
        /// Redirects the shrine's picker options so they are generated from
        /// halcyoniteDropTableTier3 with rewardOptionCount choices and the shrine's rng.
        /// </summary>
        internal static void ModifyDropTable_IL_HalcyoniteShrineInteractable_DropRewards(ILContext il)
        {
            ILCursor c = new ILCursor(il);
            if (c.TryGotoNext(x => x.MatchStfld(typeof(GenericPickupController.CreatePickupInfo), nameof(GenericPickupController.CreatePickupInfo.pickerOptions))))
            {
                // Marks the pickerOptions store as the jump target, then searches backward to the
                // set_pickup call that comes before it.
                ILLabel endIf = c.MarkLabel();
                if (c.TryGotoPrev(x => x.MatchCallOrCallvirt(typeof(GenericPickupController.CreatePickupInfo), "set_pickup")))
                {
                    if (c.TryGotoNext(MoveType.After, x => x.MatchLdloca(out _)))
                    {
                        c.Emit(OpCodes.Ldarg_0);
                        // Branching to the label skips the original instructions between the local
                        // address load and the pickerOptions store, so the value stored there
                        // comes from this delegate.
                        c.EmitDelegate<Func<HalcyoniteShrineInteractable, PickupPickerController.Option[]>>(self => PickupPickerController.GenerateOptionsFromDropTable(self.rewardOptionCount, self.halcyoniteDropTableTier3, self.rng));
                        c.Emit(OpCodes.Br, endIf);
                        c.GotoLabel(endIf);
                        c.Emit(OpCodes.Pop);
                        return;
                    }
                }

                // Reached when either inner search fails, and nothing is emitted in that case.
                Lanrania.log.LogErrorCaller(c, "failed find pickupIndex");
                return;
            }
            Lanrania.log.LogErrorCaller(c, "failed find pickerOptions");
        }

        /// <summary>
        /// Server-side check made when crafting is confirmed. If the best-fit recipe's result is
        /// blacklisted, the original is not called, so nothing is crafted, and a chat broadcast
        /// names the player and the tier-coloured pickup.
        /// </summary>
        [Hook(typeof(CraftingController), nameof(CraftingController.OnConfirmServer))]
        private static void Block_On_CraftingController_OnConfirmServer(Action<CraftingController> orig, CraftingController self)
        {
            if (!IsExplicitPickupAvailable(self.bestFitRecipe.result))
            {
                Chat.SimpleChatMessage chatMessage = new Chat.SimpleChatMessage();
                // The null-conditional leaves the name empty when the participant master has no
                // player controller.
                chatMessage.baseToken = "<color=#AAE6F0>" +
                    self.networkUIPromptController.currentParticipantMaster.playerCharacterMasterController?.GetDisplayName() + "</color>" +
                    $"<color=#FF8282> failed to craft {Util.GenerateColoredString(ItemBlacklist.GetPickupName(self.bestFitRecipe.result), PickupCatalog.GetPickupDef(self.bestFitRecipe.result).baseColor)} as it is blacklisted</color>";

                Chat.SendBroadcastChat(chatMessage);
            }
            else
                orig(self);
        }

        /// <summary>
        /// Finds the local that starts as 0, which the original uses as a lunar-refresh flag, and
        /// sets it to 1 after the lunar drop list is loaded. It then appends
        /// availableItems.Add(itemIndex) after the list Add, so the run's item mask follows the
        /// drop lists.
        /// </summary>
        [Hook(typeof(Run), nameof(Run.EnableItemDrop))]
        private static void Fix_IL_Run_EnableItemDrop(ILContext il)
        {
            ILCursor c = new ILCursor(il);
            // Placeholder index, overwritten by the matched stloc when the search succeeds.
            int refreshLunarsFlagIndex = 1;
            if (!c.TryGotoNext(x => x.MatchLdcI4(0), x => x.MatchStloc(out refreshLunarsFlagIndex)) ||
                !c.TryGotoNext(MoveType.After, x => x.MatchLdfld<Run>("availableLunarItemDropList")))
                Lanrania.log.LogErrorCaller(c, "failed to find lunar");
            c.Emit(OpCodes.Ldc_I4_1);
            c.Emit(OpCodes.Stloc, refreshLunarsFlagIndex);

            if (c.TryGotoNext(MoveType.After, x => x.MatchCallOrCallvirt(typeof(List<PickupIndex>).GetMethod(nameof(List<PickupIndex>.Add)))))
            {
                c.Emit(OpCodes.Ldarg_0);
                c.Emit(OpCodes.Ldfld, typeof(Run).GetField(nameof(Run.availableItems)));
                c.Emit(OpCodes.Ldarg_1);
                c.Emit(OpCodes.Callvirt, typeof(ItemMask).GetMethod(nameof(ItemMask.Add)));
            }
            else
                Lanrania.log.LogErrorCaller(c, "failed to find list.Add");

        }

        /// <summary>
        /// Mirror of the EnableItemDrop patch for removal. It forces the lunar refresh flag and
        /// removes the item from availableItems after the list Remove call.
        /// </summary>
        [Hook(typeof(Run), nameof(Run.DisableItemDrop))]
        private static void Fix_IL_Run_DisableItemDrop(ILContext il)
        {
            ILCursor c = new ILCursor(il);
            int refreshLunarsFlagIndex = 1;
            if (!c.TryGotoNext(x => x.MatchLdcI4(0), x => x.MatchStloc(out refreshLunarsFlagIndex)) ||
                !c.TryGotoNext(MoveType.After, x => x.MatchLdfld<Run>("availableLunarItemDropList")))
                Lanrania.log.LogErrorCaller(c, "failed to find lunar");
            c.Emit(OpCodes.Ldc_I4_1);
            c.Emit(OpCodes.Stloc, refreshLunarsFlagIndex);

            if (c.TryGotoNext(MoveType.After, x => x.MatchCallOrCallvirt(typeof(List<PickupIndex>).GetMethod(nameof(List<PickupIndex>.Remove)))))
            {
                c.Emit(OpCodes.Ldarg_0);
                c.Emit(OpCodes.Ldfld, typeof(Run).GetField(nameof(Run.availableItems)));
                c.Emit(OpCodes.Ldarg_1);
                c.Emit(OpCodes.Callvirt, typeof(ItemMask).GetMethod(nameof(ItemMask.Remove)));
                c.Emit(OpCodes.Pop); //remove returns result
            }
            else
                Lanrania.log.LogErrorCaller(c, "failed to find list.remove");

        }

        /// <summary>
        /// Same pattern applied to equipment: it forces the lunar refresh flag after
        /// availableLunarEquipmentDropList is loaded and adds the equipment to availableEquipment
        /// after the list Add.
        /// </summary>
        [Hook(typeof(Run), nameof(Run.EnableEquipmentDrop))]
        private static void Fix_IL_Run_EnableEquipmentDrop(ILContext il)
        {
            ILCursor c = new ILCursor(il);
            int refreshLunarsFlagIndex = 1;
            if (!c.TryGotoNext(x => x.MatchLdcI4(0), x => x.MatchStloc(out refreshLunarsFlagIndex)) ||
                !c.TryGotoNext(MoveType.After, x => x.MatchLdfld<Run>("availableLunarEquipmentDropList")))
                Lanrania.log.LogErrorCaller(c, "failed to find lunar");
            c.Emit(OpCodes.Ldc_I4_1);
            c.Emit(OpCodes.Stloc, refreshLunarsFlagIndex);

            if (c.TryGotoNext(MoveType.After, x => x.MatchCallOrCallvirt(typeof(List<PickupIndex>).GetMethod(nameof(List<PickupIndex>.Add)))))
            {
                c.Emit(OpCodes.Ldarg_0);
                c.Emit(OpCodes.Ldfld, typeof(Run).GetField(nameof(Run.availableEquipment)));
                c.Emit(OpCodes.Ldarg_1);
                c.Emit(OpCodes.Callvirt, typeof(EquipmentMask).GetMethod(nameof(EquipmentMask.Add)));
            }
            else
                Lanrania.log.LogErrorCaller(c, "failed to find list.Add");

        }
        #endregion
        #region UI

        /// <summary>
        /// Hooks right after GetComponent&lt;GridLayoutGroup&gt;(). The grid is duplicated and
        /// passed together with the controller to a delegate that consumes both, so the original
        /// still receives its grid.
        /// </summary>
        [Hook(typeof(RuleCategoryController),nameof(RuleCategoryController.SetupGridVoteDisplayPopout))]
        private static void ScaleSize_IL_RuleCategoryController_SetupGridVoteDisplayPopout(ILContext il)
        {
            ILCursor c = new ILCursor(il);

            Reflection.MethodInfo getc = typeof(Component).GetMethod("GetComponent", Type.EmptyTypes).MakeGenericMethod(typeof(GridLayoutGroup));

            if (c.TryGotoNext(MoveType.After, x => x.MatchCallOrCallvirt(getc)))
            {
                c.Emit(OpCodes.Dup);
                c.Emit(OpCodes.Ldarg_0);
                c.EmitDelegate((GridLayoutGroup grid, RuleCategoryController self) =>
                {
                    int count = self.rulesToDisplay.Count;

                    // Above 144 rules, cells shrink so their total area matches 144 cells of 64
                    // units. For example, with 256 rules the cell size is 64·√(144/256) = 48, rows
                    // = (int)√(16/9·256) = 21, and the panel width delta is 48·(21−9) = 576.
                    if (self.currentCategory != null && count > 144)
                    {
                        int rows = (int)Mathf.Sqrt(16f / 9f * count);
                        grid.constraint = GridLayoutGroup.Constraint.Flexible;
                        float size = 64 * Mathf.Sqrt(144f / count);
                        RectTransform rect = self.popoutPanelInstance.GetComponent<RectTransform>();
                        grid.cellSize = size * Vector2.one;
                        rect.sizeDelta = new Vector2(size * (rows - 9), 0);
                    }

                    // Only the item/equipment and drone categories get the "Save to config"
                    // button, which writes the current votes through SaveFromVotes.
                    if(self.currentCategory != null && (self.currentCategory.subtitleToken == "RULE_HEADER_ITEMSANDEQUIPMENT_SUBTITLE" || self.currentCategory.displayToken == "RULE_HEADER_DRONES"))
                    {
                        GameObject newButton = UnityEngine.Object.Instantiate(ItemBlacklist.buttonPrefab, self.popoutPanelInstance.transform.Find("Canvas/Main"));
                        HGButton button = newButton.GetComponent<HGButton>();
                        button.onClick.AddListener(ItemBlacklist.SaveFromVotes);
                        button.selectOnPointerEnter = false;


                        // The label component is added at runtime to the prefab's "Text" child.
                        HGTextMeshProUGUI label = newButton.transform.Find("Text").gameObject.AddComponent<HGTextMeshProUGUI>();
                        label.fontSize = 24;
                        label.outlineColor = Color.black;
                        label.enableWordWrapping = false;
                        label.alignment = TextAlignmentOptions.Center;
                        label.text = "Save to config";
                    }
                });
            }
            else
                Lanrania.log.LogErrorCaller(c, "failed find GridLayoutGroup");
        }
        #endregion
        /// <summary>
        /// Post-processing shared by the drop tables without a Run argument: after the original
        /// builds its selection, DropRate rewrites the weights of the selector it finds on the
        /// table.
        /// </summary>
        private static void Modify_On_PickupDropTable_GenerateWeightedSelection(Action<PickupDropTable> orig, PickupDropTable self) 
        {
            orig(self); 
            DropRate.ModifySelector(DropRate.GetSelector(self)); 
        }
        /// <summary>
        /// Same as above for the overloads that take a Run. The run is passed only to the original.
        /// </summary>
        private static void ModifyRun_On_PickupDropTable_GenerateWeightedSelection(Action<PickupDropTable, Run> orig, PickupDropTable self, Run run) 
        { 
            orig(self, run); 
            DropRate.ModifySelector(DropRate.GetSelector(self)); 
        }
    }
}
