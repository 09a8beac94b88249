/*
 * Drives the plug-in's console commands through Game.Submit and checks both the printed replies
 * and what they change: the run's available item and equipment lists, the printer drop table, the
 * rule catalog and lobby ballot, and the config file. Every test shares the one game that Game
 * starts and runs one at a time, so the tests undo the commands and config edits they make before
 * they end. Choices turns a weighted selection into its live pickups, and Printer reads the tier-1
 * printer table afresh on each use.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;
using static ItemBlacklist.ItemBlacklist;
using static Tests.Game;

namespace Tests
{
    public class CommandTests
    {
        // The game starts before the first test that uses it.
        public CommandTests() => Output();

        /// <summary>
        /// Reads only the first Count entries of choices, so array slots past the count never show
        /// up in the result.
        /// </summary>
        internal static PickupIndex[] Choices(WeightedSelection<UniquePickup> selection)
            => selection.choices.Take(selection.Count).Select(c => c.value.pickupIndex).ToArray();

        /// <summary>
        /// A property, so each access reads the selector again and sees the table as last
        /// regenerated.
        /// </summary>
        private static PickupIndex[] Printer => Choices(Table<BasicPickupDropTable>("dtDuplicatorTier1").selector);

        [Fact]
        public void BlacklistAndWhitelistFollowTheRunsDropLists()
        {
            // A blacklisted item answers with a Disabled line and leaves the run's availableItems.
            Assert.Contains("Disabled: Soldier's Syringe", Submit("blacklist soldier's syringe"));
            Assert.False(Run.instance.availableItems.Contains(ItemCatalog.FindItemIndex("Syringe")));
            // With no name, blacklist prints the current list, which now holds the syringe.
            Assert.Contains("Soldier's Syringe", Submit("blacklist"));
            // Upper case, a dropped apostrophe and a cut-off second word still resolve to
            // Soldier's Syringe, which returns to availableItems.
            Assert.Contains("Enabled: Soldier's Syringe", Submit("whitelist SOLDIERS syr"));
            Assert.True(Run.instance.availableItems.Contains(ItemCatalog.FindItemIndex("Syringe")));
            Assert.Contains("Soldier's Syringe\nGasoline", Submit("whitelist"));
            // An unknown name is reported back instead of changing a list.
            Assert.Contains("Failed to find nosuchthing", Submit("whitelist nosuchthing"));
        }

        [Fact]
        public void ItemsComeFirstAndEquipmentFollowsItsDropList()
        {
            // The whole reply is a single green line, so fuel acted on the item Fuel Cell and on
            // nothing else.
            Assert.Equal("<color=green>Disabled: Fuel Cell</color>\n", Submit("blacklist fuel"));
            Submit("whitelist fuel");
            // Equipment goes through the same commands but is checked in availableEquipment; saw
            // merang with a space still finds Sawmerang.
            Submit("blacklist sawmerang");
            Assert.False(Run.instance.availableEquipment.Contains(EquipmentCatalog.FindEquipmentIndex("Saw")));
            Assert.Contains("Enabled: Sawmerang", Submit("whitelist saw merang"));
            Assert.True(Run.instance.availableEquipment.Contains(EquipmentCatalog.FindEquipmentIndex("Saw")));
        }

        [Fact]
        public void EnablingAnItemRebuildsTheLunarList()
        {
            // Whitelisting gasoline rebuilds the combined lunar list from the lunar item list:
            // with ShapedGlass taken out of the item list it is missing from the combined list,
            // and once it is put back it returns.
            Run.instance.availableLunarItemDropList.Remove(Pickup("ShapedGlass"));
            Submit("whitelist gasoline");
            Assert.DoesNotContain(Pickup("ShapedGlass"), Run.instance.availableLunarCombinedDropList);
            Run.instance.availableLunarItemDropList.Add(Pickup("ShapedGlass"));
            Submit("whitelist gasoline");
            Assert.Contains(Pickup("ShapedGlass"), Run.instance.availableLunarCombinedDropList);
        }

        [Fact]
        public void CommandsNeedARun()
        {
            // Destroy makes Run.instance compare equal to null, so the command refuses to act.
            Object.Destroy(Run.instance);
            Assert.Contains("Must be in a run", Submit("blacklist gasoline"));
            // Adds a fresh Run for the tests that follow.
            new GameObject("Run").AddComponent<Run>();
        }

        [Fact]
        public void PrinterCommandsKeepTheListAndRegenerate()
        {
            // chargecell names the same item as fuel cell, so the printer list shows Fuel Cell
            // once, after the Gasoline and Will-o'-the-wisp it starts with.
            Submit("blacklistprinter fuel cell");
            Submit("blacklistprinter chargecell");
            Assert.Equal("--- Printing blacklist ---\nGasoline\nWill-o'-the-wisp\nFuel Cell\n", Submit("blacklistprinter"));
            // With no name, whitelistprinter prints a reply without Fuel Cell; the next line takes
            // Fuel Cell off the printer list again.
            Assert.DoesNotContain("Fuel Cell", Submit("whitelistprinter"));
            Submit("whitelistprinter fuel cell");

            // Whitelisting Gasoline for printers puts it back in the tier-1 printer table and
            // blacklisting it removes it again, while the chest table dtChest1 keeps it
            // throughout.
            Assert.Contains("Enabled: Gasoline for printers", Submit("whitelistprinter gasoline"));
            Assert.Contains(Pickup("Gasoline"), Printer);
            Submit("blacklistprinter gasoline");
            Assert.DoesNotContain(Pickup("Gasoline"), Printer);
            Assert.Contains(Pickup("Gasoline"), Choices(Table<BasicPickupDropTable>("dtChest1").selector));
        }

        [Fact]
        public void ReloadedPrinterListIsInForce()
        {
            // Rewriting the config line and reloading replaces the printer list with exactly the
            // syringe and regenerates the printer table, so Gasoline can be printed again.
            Reload("Printer Blacklist", "Soldier's Syringe");
            Assert.Equal(new[] { Pickup("Syringe") }, printerBlacklist);
            Assert.DoesNotContain(Pickup("Syringe"), Printer);
            Assert.Contains(Pickup("Gasoline"), Printer);
            // Restores the printer list the other tests expect.
            Reload("Printer Blacklist", "Gasoline, will-o");
        }

        /// <summary>
        /// Names, in catalog order, the rules whose vote in the ballot has choiceValue 1; the
        /// ballot is indexed by each rule's globalIndex.
        /// </summary>
        private static string[] OffRules(PreGameRuleVoteController.Vote[] ballot)
            => RuleCatalog.allRuleDefs.Where(r => ballot[r.globalIndex].choiceValue == 1).Select(r => r.globalName).ToArray();

        [Fact]
        public void SigningInVotesOffTheDefaultBlacklist()
        {
            // Signing in fills the user's cached ballot from the config's default blacklist:
            // Mushroom, guillot resolved to Guillotine, saw and healing, while nosuchitem matches
            // nothing and is left out.
            LocalUser user = LocalUserManager.SignIn();
            Assert.Equal(new[] { "Items.Mushroom", "Items.Guillotine", "Equipment.Saw", "Drones.HealingDrone" },
                OffRules(PreGameRuleVoteController.LocalUserBallotPersistenceManager.votesCache[user]));
        }

        [Fact]
        public void PopoutButtonSavesTheVotesToConfig()
        {
            // Moves this user to the head of the local user list, ahead of users signed in by
            // other tests.
            LocalUser user = LocalUserManager.SignIn();
            LocalUserManager.readOnlyLocalUsersList.Remove(user);
            LocalUserManager.readOnlyLocalUsersList.Insert(0, user);
            PreGameRuleVoteController.Vote[] ballot = PreGameRuleVoteController.LocalUserBallotPersistenceManager.votesCache[user];
            // Turns Mushroom back on and GunnerDrone off in the ballot, so the saved lines must
            // differ from the defaults.
            ballot[RuleCatalog.FindRuleDef("Items.Mushroom").globalIndex].choiceValue = 0;
            ballot[RuleCatalog.FindRuleDef("Drones.GunnerDrone").globalIndex].choiceValue = 1;

            RuleCategoryController controller = new GameObject("Category").AddComponent<RuleCategoryController>();
            controller.SetData(RuleCatalog.allCategoryDefs[0]);
            Transform button = controller.popoutPanelInstance.transform.Find("Canvas/Main/GenericButton");
            Assert.Equal("Save to config", button.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text);
            // The popout's GenericButton is labelled Save to config, and its click writes the
            // ballot out by internal names: Items keeps only Guillotine, and Drones gains
            // GunnerDrone ahead of HealingDrone.
            button.GetComponent<RoR2.UI.HGButton>().onClick.Invoke();
            Assert.Contains("Items = Guillotine\n", ConfigText());
            Assert.Contains("Drones = GunnerDrone, HealingDrone\n", ConfigText());
            // Puts both default lines back for later tests.
            Reload("Items", "Mushroom, guillot, nosuchitem");
            Reload("Drones", "healing");

            // A category with 256 rules shrinks the grid cells from the 64 pixels the stub starts
            // with to 48, and the panel becomes 576 wide, which is twelve such cells.
            RuleCategoryDef big = new RuleCategoryDef();
            big.children.AddRange(Enumerable.Repeat(RuleCatalog.allRuleDefs[0], 256));
            controller.SetData(big);
            Assert.Equal(48, controller.popoutPanelInstance.transform.Find("Canvas/Main").GetComponent<UnityEngine.UI.GridLayoutGroup>().cellSize.x);
            Assert.Equal(576, controller.popoutPanelInstance.GetComponent<RectTransform>().sizeDelta.x);
        }

        [Fact]
        public void RulesCarryTooltipsAndHideWhatCannotDrop()
        {
            // Item rule choices carry the pickup token and the tier's dark color; EmptyBottle and
            // ShinyPearl have rules that are hidden in the lobby, and TestItem gets no rule at
            // all.
            RuleChoiceDef syringe = RuleCatalog.FindRuleDef("Items.Syringe").FindChoice("Off");
            Assert.Equal("ITEM_SYRINGE_PICKUP", syringe.tooltipBodyToken);
            Assert.Equal(ColorCatalog.GetColor(ColorCatalog.ColorIndex.Tier1ItemDark), syringe.tooltipNameColor);
            Assert.False(RuleCatalog.FindRuleDef("Items.Syringe").hideLobbyDisplay);
            Assert.True(RuleCatalog.FindRuleDef("Items.EmptyBottle").hideLobbyDisplay);
            Assert.True(RuleCatalog.FindRuleDef("Items.ShinyPearl").hideLobbyDisplay);
            Assert.Null(RuleCatalog.FindRuleDef("Items.TestItem"));

            RuleChoiceDef saw = RuleCatalog.FindRuleDef("Equipment.Saw").FindChoice("Off");
            // Equipment names use the equipment color with its green channel scaled by 0.75,
            // compared to four decimals, together with the unlock icon; drones take the tier-2
            // dark color and a DRONE_ pickup token.
            Assert.Equal(0.75f * ColorCatalog.GetColor(ColorCatalog.ColorIndex.Equipment).g, saw.tooltipNameColor.g, 4);
            Assert.Equal("Textures/MiscIcons/texUnlockIcon", saw.spritePath);
            RuleChoiceDef drone = RuleCatalog.FindRuleDef("Drones.HealingDrone").FindChoice("Off");
            Assert.Equal(ColorCatalog.GetColor(ColorCatalog.ColorIndex.Tier2ItemDark), drone.tooltipNameColor);
            Assert.Equal("DRONE_HEALINGDRONE_PICKUP", drone.tooltipBodyToken);
        }

        [Fact]
        public void NamesMatchWholeInternalNamesOrPartsOfEnglishNames()
        {
            // Whole internal names match in any case, but with the second argument true the
            // partial internal name guillo finds nothing; English names match without regard to
            // spaces and in part, so will-o finds Wisp and ss finds two items.
            Assert.Equal("Guillotine", GetItemDefs("GUILLOTINE", false).Single().name);
            Assert.Empty(GetItemDefs("guillo", true));
            Assert.Equal("Syringe", GetItemDefs("Soldier'sSyringe", false).Single().name);
            Assert.Equal("Wisp", GetItemDefs("will-o", false).Single().name);
            Assert.Equal(2, GetItemDefs("ss", false).Count());
            Assert.Empty(GetItemDefs("nosuch", false));
            // CreateStringArray splits on commas, trims each entry, drops empty ones and removes
            // the spaces around an equals sign.
            Assert.Equal(new[] { "a", "b=1.5", "c" }, CreateStringArray(" a, b = 1.5 ,, c "));
        }
    }
}
