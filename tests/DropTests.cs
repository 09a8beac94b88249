/*
 * Checks the drop-rate config and how far the blacklist reaches into drop generation: table
 * weights read through DropRate.GetSelector, explicit tables, boss and boss-hunter rewards, shrine
 * options, crafting results and the private explicit-availability check. It runs on the single
 * game that Game starts, whose start log and rewritten config come from the Drop Rates line Game
 * writes. LastDrop reads the latest droplet and Weight reads one pickup's weight. Tests that ban
 * pickups or change settings restore them before they end.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RoR2;
using UnityEngine;
using Xunit;
using static Tests.Game;

namespace Tests
{
    public class DropTests
    {
        // The game starts before the first test that uses it.
        public DropTests() => Output();

        /// <summary>
        /// The most recent entry that PickupDropletController recorded in created.
        /// </summary>
        private static GenericPickupController.CreatePickupInfo LastDrop => PickupDropletController.created.Last();

        /// <summary>
        /// Looks the pickup up among the selector's live entries; First throws if the table lacks
        /// it, so each call must name a pickup the table holds.
        /// </summary>
        private static float Weight(string table, string item)
        {
            WeightedSelection<UniquePickup> selection = ItemBlacklist.DropRate.GetSelector(Table<PickupDropTable>(table));
            return selection.choices.Take(selection.Count).First(c => c.value.pickupIndex == Pickup(item)).weight;
        }

        [Fact]
        public void DropRateConfigResolvesWarnsAndRewrites()
        {
            // These come from the Drop Rates line Game writes: Syringe resolves to Soldier's
            // Syringe, nonsense and a=1=2 are invalid, nosuch matches nothing, and ChargeCell = 2
            // is a second entry for Fuel Cell, so the first rate, 1.5, stands.
            foreach (string line in new[] { "Found Fuel Cell = 1.5", "Found Soldier's Syringe = 3", "Found Sawmerang = 2", "\"nonsense\" is an invalid format",
                "\"a=1=2\" is an invalid format", "failed to find a match for nosuch=2", "duplicate Fuel Cell from ChargeCell=2, ignoring" })
                Assert.Contains(line, StartLog);
            // The line is written back with Fuel Cell under its internal name ChargeCell and
            // without a=1=2, nosuch or the duplicate.
            Assert.Contains("Pickups = ChargeCell = 1.5, Syringe=3, Saw=2, Knurl=4, nonsense", ConfigText());
        }

        [Fact]
        public void DropRatesMultiplyEveryTablesWeights()
        {
            // Each rate multiplies the table's own weight: in dtChest1 the syringe goes from 0.8
            // to 2.4 and Fuel Cell from 0.2 to 0.3, dtArena gives the same, and the other tables
            // give the bare rate.
            Assert.Equal(0.8f * 3, Weight("dtChest1", "Syringe"), 4);
            Assert.Equal(0.2f * 1.5f, Weight("dtChest1", "ChargeCell"), 4);
            Assert.Equal(0.8f * 3, Weight("dtArena", "Syringe"), 4);
            Assert.Equal(1.5f, Weight("dtDoppelganger", "ChargeCell"), 4);
            Assert.Equal(4f, Weight("dtBossExplicit", "Knurl"), 4);
            Assert.Equal(3f, Weight("dtFreeChest", "Syringe"), 4);
        }

        [Fact]
        public void ChangedDropRatesReapplyAndBlankTurnsTheHooksOff()
        {
            // Kept so the original rates can be put back.
            string rates = ItemBlacklist.IBConfig.dropRates.Value;
            // With only Gasoline = 5, its weight becomes 0.8 times 5, which is 4, and the syringe
            // falls back to 0.8: earlier rates are replaced, not added to.
            Reload("Pickups", "Gasoline = 5");
            Assert.Equal(4f, Weight("dtChest1", "Gasoline"), 4);
            Assert.Equal(0.8f, Weight("dtChest1", "Syringe"), 4);

            MethodBase doppelganger = AccessTools.Method(typeof(DoppelgangerDropTable), "GenerateWeightedSelection");
            // A blank line removes the Doppelganger prefix; GetPatchInfo gives null once a method
            // has no patches, hence the null-conditional.
            Reload("Pickups", " ");
            Assert.Null(Harmony.GetPatchInfo(doppelganger)?.Prefixes.FirstOrDefault());
            // Restoring the rates adds exactly one prefix back, and the free chest again weighs
            // the syringe at 3.
            Reload("Pickups", rates);
            Assert.Single(Harmony.GetPatchInfo(doppelganger).Prefixes);
            Assert.Equal(3f, Weight("dtFreeChest", "Syringe"), 4);
        }

        [Fact]
        public void BannedPickupsLeaveExplicitTablesAndBossRewards()
        {
            ExplicitPickupDropTable table = Table<ExplicitPickupDropTable>("dtBossExplicit");
            // Banning Knurl leaves Behemoth alone in the explicit table; with both banned,
            // GeneratePickup seeded with 1 yields PickupIndex.none.
            Submit("blacklist knurl");
            Assert.Equal(new[] { Pickup("Behemoth") }, CommandTests.Choices(table.weightedSelection));
            Submit("blacklist behemoth");
            Assert.Equal(PickupIndex.none, table.GeneratePickup(new Xoroshiro128Plus(1)).pickupIndex);

            // A boss whose drop is the banned Knurl still drops something, and it is taken from
            // the run's tier-2 drop list.
            BossGroup boss = new GameObject("Boss").AddComponent<BossGroup>();
            boss.bossDropTables.Add(table);
            boss.bossDrops.Add(new UniquePickup(Pickup("Knurl")));
            boss.DropRewards();
            Assert.Contains(LastDrop.pickup.pickupIndex, Run.instance.availableTier2DropList);

            // With both table pickups banned, the boss hunter gives ShinyPearl; once Knurl is
            // allowed again, it gives Knurl.
            EquipmentSlot hunter = new GameObject("Hunter").AddComponent<EquipmentSlot>();
            hunter.bossHunterDropTable = table;
            hunter.FireBossHunter();
            Assert.Equal(Pickup("ShinyPearl"), LastDrop.pickup.pickupIndex);
            Submit("whitelist knurl");
            hunter.FireBossHunter();
            Assert.Equal(Pickup("Knurl"), LastDrop.pickup.pickupIndex);
            // Behemoth is enabled again so later tests see the whole table.
            Submit("whitelist behemoth");
        }

        [Fact]
        public void HalcyoniteOptionsFollowTheSetting()
        {
            // With the setting on, every option is Behemoth from the tier-3 table; with it off,
            // the options come from the chest table; on again, three options are Behemoth.
            HalcyoniteShrineInteractable shrine = new GameObject("Shrine").AddComponent<HalcyoniteShrineInteractable>();
            shrine.dropTable = Table<BasicPickupDropTable>("dtChest1");
            shrine.halcyoniteDropTableTier3 = Table<BasicPickupDropTable>("dtTier3Item");
            shrine.DropRewards();
            Assert.All(LastDrop.pickerOptions, o => Assert.Equal(Pickup("Behemoth"), o.pickup.pickupIndex));

            Reload("Modify Halcyonite Drop Tables", "false");
            shrine.DropRewards();
            Assert.All(LastDrop.pickerOptions, o => Assert.Contains(o.pickup.pickupIndex, CommandTests.Choices(Table<BasicPickupDropTable>("dtChest1").selector)));
            Reload("Modify Halcyonite Drop Tables", "true");
            shrine.DropRewards();
            Assert.Equal(3, LastDrop.pickerOptions.Count(o => o.pickup.pickupIndex == Pickup("Behemoth")));
        }

        [Fact]
        public void CraftingABannedResultIsRefused()
        {
            // Wires up the parts a crafting confirm reads: the prompt controller's current
            // participant, whose player controller supplies the display name shown in chat.
            CraftingController crafting = new GameObject("Crafting").AddComponent<CraftingController>();
            crafting.networkUIPromptController = crafting.gameObject.AddComponent<NetworkUIPromptController>();
            CharacterMaster master = crafting.networkUIPromptController.currentParticipantMaster = crafting.gameObject.AddComponent<CharacterMaster>();
            master.playerCharacterMasterController = crafting.gameObject.AddComponent<PlayerCharacterMasterController>();
            master.playerCharacterMasterController.displayName = "Alice";
            crafting.bestFitRecipe = new CraftingController.Recipe { result = Pickup("Gasoline") };

            // A blacklisted result creates no droplet and posts a colored chat line naming the
            // player and the item; once whitelisted, the same confirm drops Gasoline.
            Submit("blacklist gasoline");
            int drops = PickupDropletController.created.Count;
            crafting.OnConfirmServer();
            Assert.Equal(drops, PickupDropletController.created.Count);
            Assert.Equal("<color=#AAE6F0>Alice</color><color=#FF8282> failed to craft <color=#999999>Gasoline</color> as it is blacklisted</color>", Chat.log.Last());
            Submit("whitelist gasoline");
            crafting.OnConfirmServer();
            Assert.Equal(Pickup("Gasoline"), LastDrop.pickup.pickupIndex);
        }

        [Fact]
        public void ExplicitPickupAvailability()
        {
            // Calls the private static check by reflection: none is refused, TestItem and Clover
            // are accepted, a blacklisted Gasoline is refused, and with no Run that Gasoline is
            // accepted again.
            MethodInfo check = typeof(ItemBlacklist.Hooks).GetMethod("IsExplicitPickupAvailable", BindingFlags.NonPublic | BindingFlags.Static);
            bool Available(PickupIndex pickup) => (bool)check.Invoke(null, new object[] { pickup });

            Assert.False(Available(PickupIndex.none));
            Assert.True(Available(Pickup("Gasoline")));
            Assert.True(Available(Pickup("TestItem")));
            Assert.True(Available(Pickup("Clover")));
            Submit("blacklist gasoline");
            Assert.False(Available(Pickup("Gasoline")));
            Run run = Run.instance;
            Run.instance = null;
            Assert.True(Available(Pickup("Gasoline")));
            // The run is put back before whitelisting, since the command needs a run.
            Run.instance = run;
            Submit("whitelist gasoline");
        }
    }
}
