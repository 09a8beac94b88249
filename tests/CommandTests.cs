using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;
using static Tests.Game;

namespace Tests
{
    public class CommandTests
    {
        [Fact]
        public void BlacklistAndWhitelistFollowTheRunsDropLists()
        {
            ItemIndex syringe = ItemCatalog.FindItemIndex("Syringe");
            Assert.Contains("Disabled: Soldier's Syringe", Submit("blacklist soldier's syringe"));
            Assert.False(Run.instance.availableItems.Contains(syringe));
            Assert.DoesNotContain(Pickup("Syringe"), Run.instance.availableTier1DropList);
            Assert.Contains("Soldier's Syringe", Submit("blacklist"));

            Assert.Contains("Enabled: Soldier's Syringe", Submit("whitelist SOLDIERS syr"));
            Assert.True(Run.instance.availableItems.Contains(syringe));
            Assert.Contains("Soldier's Syringe", Submit("whitelist"));
            Assert.Contains("Failed to find nosuchthing", Submit("whitelist nosuchthing"));
        }

        [Fact]
        public void NameOfItemAndEquipmentChangesOnlyTheItem()
        {
            Assert.Equal("<color=green>Disabled: Fuel Cell</color>\n", Submit("blacklist fuel"));
            Assert.True(Run.instance.availableEquipment.Contains(EquipmentCatalog.FindEquipmentIndex("FuelArray")));
            Submit("whitelist fuel");
            Assert.Contains("Disabled: Sawmerang", Submit("blacklist sawmerang"));
            Assert.False(Run.instance.availableEquipment.Contains(EquipmentCatalog.FindEquipmentIndex("Saw")));
            Assert.Contains("Enabled: Sawmerang", Submit("whitelist saw merang"));
            Assert.True(Run.instance.availableEquipment.Contains(EquipmentCatalog.FindEquipmentIndex("Saw")));
        }

        [Fact]
        public void EnablingAnItemRebuildsTheLunarList()
        {
            PickupIndex glass = Pickup("ShapedGlass");
            Run.instance.availableLunarItemDropList.Remove(glass);
            Submit("whitelist gasoline");
            Assert.DoesNotContain(glass, Run.instance.availableLunarCombinedDropList);
            Run.instance.availableLunarItemDropList.Add(glass);
            Submit("whitelist gasoline");
            Assert.Contains(glass, Run.instance.availableLunarCombinedDropList);
        }

        [Fact]
        public void CommandsNeedARun()
        {
            Run run = Run.instance;
            Object.Destroy(run);
            Assert.Contains("Must be in a run", Submit("blacklist"));
            Assert.Contains("Must be in a run", Submit("whitelist gasoline"));
            Run.instance = new GameObject("Run").AddComponent<Run>();
        }

        [Fact]
        public void PrinterCommandsKeepTheListAndRegenerate()
        {
            Submit("blacklistprinter fuel cell");
            Submit("blacklistprinter fuelcell");
            Assert.Equal("--- Printing blacklist ---\nGasoline\nWill-o'-the-wisp\nFuel Cell\n", Submit("blacklistprinter"));
            Assert.DoesNotContain("Fuel Cell", Submit("whitelistprinter"));
            Assert.Contains("Failed to find nothing", Submit("blacklistprinter nothing"));

            Assert.Contains("Enabled: Gasoline for printers", Submit("whitelistprinter gasoline"));
            Assert.Contains(Pickup("Gasoline"), Choices(Table<BasicPickupDropTable>("dtDuplicatorTier1").selector));
            Submit("blacklistprinter gasoline");
            Assert.DoesNotContain(Pickup("Gasoline"), Choices(Table<BasicPickupDropTable>("dtDuplicatorTier1").selector));
            Assert.Contains(Pickup("Gasoline"), Choices(Table<BasicPickupDropTable>("dtChest1").selector));
            Submit("whitelistprinter fuel cell");
        }

        [Fact]
        public void ReloadedPrinterListIsInForce()
        {
            Reload("Printer Blacklist", "Soldier's Syringe");
            Assert.Equal(new[] { Pickup("Syringe") }, ItemBlacklist.ItemBlacklist.printerBlacklist);
            Assert.DoesNotContain(Pickup("Syringe"), Choices(Table<BasicPickupDropTable>("dtDuplicatorTier1").selector));
            Assert.Contains(Pickup("Gasoline"), Choices(Table<BasicPickupDropTable>("dtDuplicatorTier1").selector));
            Reload("Printer Blacklist", "Gasoline, will-o");
        }

        [Fact]
        public void SigningInVotesOffTheDefaultBlacklist()
        {
            LocalUser user = LocalUserManager.SignIn();
            PreGameRuleVoteController.Vote[] ballot = PreGameRuleVoteController.LocalUserBallotPersistenceManager.votesCache[user];
            string[] off = RuleCatalog.allRuleDefs.Where(r => ballot[r.globalIndex].choiceValue == 1).Select(r => r.globalName).ToArray();
            Assert.Equal(new[] { "Items.Mushroom", "Items.Guillotine", "Equipment.Saw", "Drones.HealingDrone" }, off);
        }

        [Fact]
        public void PopoutButtonSavesTheVotesToConfig()
        {
            LocalUser user = LocalUserManager.SignIn();
            PreGameRuleVoteController.Vote[] ballot = PreGameRuleVoteController.LocalUserBallotPersistenceManager.votesCache[user];
            ballot[RuleCatalog.FindRuleDef("Items.Mushroom").globalIndex].choiceValue = 0;
            ballot[RuleCatalog.FindRuleDef("Items.Knurl").globalIndex].choiceValue = 1;
            ballot[RuleCatalog.FindRuleDef("Drones.GunnerDrone").globalIndex].choiceValue = 1;
            LocalUserManager.readOnlyLocalUsersList.Remove(user);
            LocalUserManager.readOnlyLocalUsersList.Insert(0, user);

            RuleCategoryController controller = new GameObject("Category").AddComponent<RuleCategoryController>();
            controller.SetData(RuleCatalog.allCategoryDefs[0]);
            Transform button = controller.popoutPanelInstance.transform.Find("Canvas/Main/GenericButton");
            Assert.Equal("Save to config", button.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text);
            button.GetComponent<RoR2.UI.HGButton>().onClick.Invoke();

            Assert.Contains("Items = Guillotine, Knurl\n", ConfigText());
            Assert.Contains("Drones = GunnerDrone, HealingDrone\n", ConfigText());
            Reload("Items", "Mushroom, guillot, nosuchitem");
            Reload("Drones", "healing");
        }

        [Fact]
        public void LargePopoutScalesTheGrid()
        {
            RuleCategoryDef big = new RuleCategoryDef { displayToken = "RULE_HEADER_DRONES" };
            big.children.AddRange(Enumerable.Repeat(RuleCatalog.allRuleDefs[0], 256));
            RuleCategoryController controller = new GameObject("Category").AddComponent<RuleCategoryController>();
            controller.SetData(big);
            UnityEngine.UI.GridLayoutGroup grid = controller.popoutPanelInstance.transform.Find("Canvas/Main").GetComponent<UnityEngine.UI.GridLayoutGroup>();
            Assert.Equal(48, grid.cellSize.x);
            Assert.Equal(576, controller.popoutPanelInstance.GetComponent<RectTransform>().sizeDelta.x);
        }

        [Fact]
        public void RulesCarryTooltipsAndHideWhatCannotDrop()
        {
            RuleDef syringe = RuleCatalog.FindRuleDef("Items.Syringe");
            Assert.Equal("ITEM_SYRINGE_PICKUP", syringe.FindChoice("Off").tooltipBodyToken);
            Assert.Equal(ColorCatalog.GetColor(ColorCatalog.ColorIndex.Tier1ItemDark), syringe.FindChoice("On").tooltipNameColor);
            Assert.False(syringe.hideLobbyDisplay);
            Assert.True(RuleCatalog.FindRuleDef("Items.EmptyBottle").hideLobbyDisplay);
            Assert.True(RuleCatalog.FindRuleDef("Items.ShinyPearl").hideLobbyDisplay);
            Assert.Null(RuleCatalog.FindRuleDef("Items.TestItem"));

            RuleChoiceDef saw = RuleCatalog.FindRuleDef("Equipment.Saw").FindChoice("Off");
            Assert.Equal(0.75f, saw.tooltipNameColor.g / ColorCatalog.GetColor(ColorCatalog.ColorIndex.Equipment).g, 3);
            Assert.Equal("Textures/MiscIcons/texUnlockIcon", saw.spritePath);
            RuleChoiceDef drone = RuleCatalog.FindRuleDef("Drones.HealingDrone").FindChoice("Off");
            Assert.Equal(ColorCatalog.GetColor(ColorCatalog.ColorIndex.Tier2ItemDark), drone.tooltipNameColor);
            Assert.Equal("DRONE_HEALINGDRONE_PICKUP", drone.tooltipBodyToken);
        }

        [Fact]
        public void NamesMatchWholeInternalNamesOrPartsOfEnglishNames()
        {
            Assert.Equal(new[] { "Guillotine" }, ItemBlacklist.ItemBlacklist.GetItemDefs("guillotine", false).Select(d => d.name));
            Assert.Empty(ItemBlacklist.ItemBlacklist.GetItemDefs("guillo", true));
            Assert.Equal(new[] { "Syringe" }, ItemBlacklist.ItemBlacklist.GetItemDefs("Soldier'sSyringe", false).Select(d => d.name));
            Assert.Equal(new[] { "Wisp" }, ItemBlacklist.ItemBlacklist.GetItemDefs("WILL-O", false).Select(d => d.name));
            Assert.Equal(2, ItemBlacklist.ItemBlacklist.GetItemDefs("ss", false).Count());
            Assert.Empty(ItemBlacklist.ItemBlacklist.GetItemDefs("nosuch", false));
            Assert.Equal(new[] { "a", "b=1.5", "c" }, ItemBlacklist.ItemBlacklist.CreateStringArray(" a, b = 1.5 ,, c "));
        }

        internal static PickupIndex[] Choices(WeightedSelection<UniquePickup> selection)
            => selection.choices.Take(selection.Count).Select(c => c.value.pickupIndex).ToArray();
    }
}
