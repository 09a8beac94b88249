// Stand-in for the game (RoR2 with .UI and .Networking): catalogs of a small content set of its own, the
// console, a run with its drop lists, drop tables, lobby rules and votes, boss rewards, the Halcyonite
// shrine, crafting and chat. Drops, crafts and chat lines are recorded so they can be read back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using RoR2.Networking;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RoR2
{
    public enum ItemIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }
    public enum DroneIndex { None = -1 }
    /// <summary>
    /// The game's enum also lists void tiers, so tier values past Boss need not match it.
    /// </summary>
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, Consumed, NoTier }
    public enum ConVarFlags { None, ExecuteOnServer }

    [AttributeUsage(AttributeTargets.Method)]
    public class ConCommandAttribute : Attribute
    {
        public string commandName;
        public ConVarFlags flags;
        public string helpText;
    }

    public struct ConCommandArgs
    {
        public List<string> userArgs;
        public int Count => userArgs.Count;
        public string this[int i] => userArgs[i];
    }

    public class Console
    {
        // Runs the [ConCommand] method named by the line's first word, found in the game and the assemblies
        // built on it, with the other words as its arguments.
        public static void SubmitCmd(NetworkUser sender, string cmd)
        {
            // Splits on spaces alone, so quoted arguments and semicolon-separated commands are not
            // treated as the game's console treats them.
            List<string> words = cmd.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
            if (words.Count == 0)
                return;
            string game = typeof(Console).Assembly.GetName().Name;
            MethodInfo command = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetName().Name == game || a.GetReferencedAssemblies().Any(r => r.Name == game)).SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .FirstOrDefault(m => m.GetCustomAttribute<ConCommandAttribute>()?.commandName == words[0]);
            if (command == null)
                Debug.LogError($"Command \"{words[0]}\" not found.");
            else
                command.Invoke(null, new object[] { new ConCommandArgs { userArgs = words.Skip(1).ToList() } });
        }
    }

    public record struct PickupIndex(int value)
    {
        public static readonly PickupIndex none = new PickupIndex(-1);
    }

    public record struct UniquePickup(PickupIndex pickupIndex);

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex;
        public ItemTier tier;
        public string nameToken, pickupToken;
        public bool hidden;
        public UnlockableDef unlockableDef;
    }

    public class EquipmentDef : ScriptableObject
    {
        public EquipmentIndex equipmentIndex;
        public string nameToken, pickupToken;
        public bool canDrop = true, isLunar;
        public ColorCatalog.ColorIndex colorIndex = ColorCatalog.ColorIndex.Equipment;
    }

    public class DroneDef : ScriptableObject
    {
        public DroneIndex droneIndex;
        public string nameToken, pickupToken;
        public ItemTier tier;
        public ColorCatalog.ColorIndex color = ColorCatalog.ColorIndex.Tier1Item;
    }

    public class ItemTierDef : ScriptableObject
    {
        public ItemTier tier;
        public bool isDroppable;
        public ColorCatalog.ColorIndex darkColorIndex;
    }

    public class UnlockableDef : ScriptableObject
    {
    }

    public class PickupDef
    {
        public PickupIndex pickupIndex;
        public string internalName, nameToken;
        public ItemIndex itemIndex = ItemIndex.None;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public Color baseColor;
        public UnlockableDef unlockableDef;
    }

    public static class ItemCatalog
    {
        public static ItemDef[] allItemDefs = new ItemDef[0];
        public static IEnumerable<ItemIndex> allItems => allItemDefs.Select(d => d.itemIndex);
        public static ItemDef GetItemDef(ItemIndex i) => allItemDefs.ElementAtOrDefault((int)i);
        public static ItemIndex FindItemIndex(string name) => allItemDefs.FirstOrDefault(d => d.name == name)?.itemIndex ?? ItemIndex.None;
    }

    public static class EquipmentCatalog
    {
        public static EquipmentDef[] equipmentDefs = new EquipmentDef[0];
        public static IEnumerable<EquipmentIndex> allEquipment => equipmentDefs.Select(d => d.equipmentIndex);
        public static EquipmentDef GetEquipmentDef(EquipmentIndex i) => equipmentDefs.ElementAtOrDefault((int)i);
        public static EquipmentIndex FindEquipmentIndex(string name) => equipmentDefs.FirstOrDefault(d => d.name == name)?.equipmentIndex ?? EquipmentIndex.None;
    }

    public static class DroneCatalog
    {
        public static DroneDef[] droneDefs = new DroneDef[0];
        public static DroneDef GetDroneDef(DroneIndex i) => droneDefs.ElementAtOrDefault((int)i);
    }

    public static class ItemTierCatalog
    {
        public static ItemTierDef[] itemTierDefs = new ItemTierDef[0];
        public static ItemTierDef GetItemTierDef(ItemTier tier) => itemTierDefs.FirstOrDefault(t => t.tier == tier);
    }

    public static class PickupCatalog
    {
        public static PickupDef[] allPickups = new PickupDef[0];
        public static PickupDef GetPickupDef(PickupIndex i) => allPickups.ElementAtOrDefault(i.value);
        public static PickupIndex FindPickupIndex(ItemIndex i) => allPickups.FirstOrDefault(p => p.itemIndex == i && i != ItemIndex.None)?.pickupIndex ?? PickupIndex.none;
        public static PickupIndex FindPickupIndex(EquipmentIndex i) => allPickups.FirstOrDefault(p => p.equipmentIndex == i && i != EquipmentIndex.None)?.pickupIndex ?? PickupIndex.none;
        public static PickupIndex FindPickupIndex(string internalName) => allPickups.FirstOrDefault(p => p.internalName == internalName)?.pickupIndex ?? PickupIndex.none;
    }

    public static class ColorCatalog
    {
        /// <summary>
        /// Eight colours of this stub's own; the game's ColorIndex has many more entries, so the
        /// numeric values differ.
        /// </summary>
        public enum ColorIndex { None, Tier1Item, Tier1ItemDark, Tier2ItemDark, Tier3ItemDark, LunarItemDark, BossItemDark, Equipment }
        private static readonly Color[] colors =
        {
            new Color(1, 1, 1), new Color(1, 1, 1), new Color(0.6f, 0.6f, 0.6f), new Color(0.3f, 0.6f, 0.2f),
            new Color(0.6f, 0.2f, 0.2f), new Color(0.2f, 0.4f, 0.7f), new Color(0.7f, 0.7f, 0.2f), new Color(1, 0.5f, 0),
        };
        public static Color GetColor(ColorIndex i) => colors[(int)i];
    }

    public static class Language
    {
        public static readonly Dictionary<string, string> english = new();
        public static string GetString(string token) => GetString(token, "en");
        /// <summary>
        /// The language argument is ignored, and only the English table is consulted.
        /// </summary>
        public static string GetString(string token, string language) => token != null && english.TryGetValue(token, out string s) ? s : token;
    }

    public static class Util
    {
        public static string GenerateColoredString(string str, Color color)
            => $"<color=#{(int)(color.r * 255):X2}{(int)(color.g * 255):X2}{(int)(color.b * 255):X2}>{str}</color>";
    }

    public class Xoroshiro128Plus
    {
        private readonly System.Random random;
        /// <summary>
        /// Backed by System.Random with the seed cut to an int, so rolls do not follow the game's
        /// xoroshiro128+ sequence for the same seed.
        /// </summary>
        public Xoroshiro128Plus(ulong seed) => random = new System.Random((int)seed);
        public float nextNormalizedFloat => (float)random.NextDouble();
        public int RangeInt(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public class WeightedSelection<T>
    {
        public struct ChoiceInfo
        {
            public T value;
            public float weight;
        }

        public ChoiceInfo[] choices = new ChoiceInfo[8];
        public int Count { get; private set; }
        public float totalWeight { get; private set; }

        public void AddChoice(T value, float weight)
        {
            if (Count == choices.Length)
                Array.Resize(ref choices, Count * 2);
            choices[Count++] = new ChoiceInfo { value = value, weight = weight };
            totalWeight += weight;
        }

        public void RemoveChoice(int i)
        {
            Array.Copy(choices, i + 1, choices, i, --Count - i);
            RecalculateTotalWeight();
        }

        /// <summary>
        /// Resets only Count and leaves totalWeight as it was, so AddChoice then adds onto the old
        /// total; the game's Clear also sets totalWeight to zero.
        /// </summary>
        public void Clear() => Count = 0;

        public void RecalculateTotalWeight()
        {
            totalWeight = 0;
            for (int i = 0; i < Count; i++)
                totalWeight += choices[i].weight;
        }

        public T Evaluate(float normalizedIndex)
        {
            float w = normalizedIndex * totalWeight;
            for (int i = 0; i < Count - 1; i++)
                if ((w -= choices[i].weight) < 0)
                    return choices[i].value;
            return choices[Count - 1].value;
        }
    }

    public class ItemMask : Mask<ItemIndex>
    {
    }

    public class EquipmentMask : Mask<EquipmentIndex>
    {
    }

    public class Mask<T>
    {
        private readonly HashSet<T> set = new();
        public bool Contains(T i) => set.Contains(i);
        public void Add(T i) => set.Add(i);
        public bool Remove(T i) => set.Remove(i);
    }

    public class Run : MonoBehaviour
    {
        public static Run instance;
        public ItemMask availableItems = new();
        public EquipmentMask availableEquipment = new();
        public HashSet<DroneIndex> availableDrones = new();
        public HashSet<UnlockableDef> unlockablesUnlockedByAnyUser = new();
        public List<PickupIndex> availableTier1DropList = new(), availableTier2DropList = new(),
            availableTier3DropList = new(), availableBossDropList = new(),
            availableLunarItemDropList = new(), availableEquipmentDropList = new(),
            availableLunarEquipmentDropList = new(), availableLunarCombinedDropList = new();

        // A run starts with every droppable item unlocked by someone, every droppable equipment and every
        // drone, then builds its drop tables.
        private void Awake()
        {
            // Availability here ignores the lobby's rule choices, which in the game decide what
            // items and equipment a run offers.
            instance = this;
            // No user has unlocked anything in this stub, so an item with an unlockableDef, Clover
            // in this content set, never starts available.
            foreach (ItemDef def in ItemCatalog.allItemDefs)
                if (ItemDropList(def.tier) != null && (!def.unlockableDef || unlockablesUnlockedByAnyUser.Contains(def.unlockableDef)))
                {
                    availableItems.Add(def.itemIndex);
                    ItemDropList(def.tier).Add(PickupCatalog.FindPickupIndex(def.itemIndex));
                }
            foreach (EquipmentDef def in EquipmentCatalog.equipmentDefs.Where(d => d.canDrop))
            {
                availableEquipment.Add(def.equipmentIndex);
                (def.isLunar ? availableLunarEquipmentDropList : availableEquipmentDropList).Add(PickupCatalog.FindPickupIndex(def.equipmentIndex));
            }
            availableDrones.UnionWith(DroneCatalog.droneDefs.Select(d => d.droneIndex));
            RebuildLunarCombinedDropList();
            PickupDropTable.RegenerateAll(this);
        }

        private List<PickupIndex> ItemDropList(ItemTier tier) => tier switch
        {
            ItemTier.Tier1 => availableTier1DropList,
            ItemTier.Tier2 => availableTier2DropList,
            ItemTier.Tier3 => availableTier3DropList,
            ItemTier.Boss => availableBossDropList,
            ItemTier.Lunar => availableLunarItemDropList,
            _ => null,
        };

        private void RebuildLunarCombinedDropList()
        {
            availableLunarCombinedDropList.Clear();
            availableLunarCombinedDropList.AddRange(availableLunarItemDropList.Concat(availableLunarEquipmentDropList));
        }

        public bool IsPickupAvailable(PickupIndex pickupIndex)
        {
            PickupDef def = PickupCatalog.GetPickupDef(pickupIndex);
            return def != null && (availableItems.Contains(def.itemIndex) || availableEquipment.Contains(def.equipmentIndex));
        }

        // Each change to the drop lists regenerates the drop tables.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EnableItemDrop(ItemIndex itemIndex)
        {
            PickupIndex pickup = PickupCatalog.FindPickupIndex(itemIndex);
            bool refreshLunars = false;
            List<PickupIndex> lunars = availableLunarItemDropList;
            List<PickupIndex> list = ItemDropList(ItemCatalog.GetItemDef(itemIndex).tier);
            if (list != null && !list.Contains(pickup))
            {
                list.Add(pickup);
                if (list == lunars)
                    refreshLunars = true;
            }
            if (refreshLunars)
                RebuildLunarCombinedDropList();
            PickupDropTable.RegenerateAll(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DisableItemDrop(ItemIndex itemIndex)
        {
            PickupIndex pickup = PickupCatalog.FindPickupIndex(itemIndex);
            bool refreshLunars = false;
            List<PickupIndex> lunars = availableLunarItemDropList;
            List<PickupIndex> list = ItemDropList(ItemCatalog.GetItemDef(itemIndex).tier);
            if (list != null && list.Remove(pickup) && list == lunars)
                refreshLunars = true;
            if (refreshLunars)
                RebuildLunarCombinedDropList();
            PickupDropTable.RegenerateAll(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EnableEquipmentDrop(EquipmentIndex equipmentIndex)
        {
            PickupIndex pickup = PickupCatalog.FindPickupIndex(equipmentIndex);
            bool refreshLunars = false;
            List<PickupIndex> lunars = availableLunarEquipmentDropList;
            List<PickupIndex> list = EquipmentCatalog.GetEquipmentDef(equipmentIndex).isLunar ? lunars : availableEquipmentDropList;
            if (!list.Contains(pickup))
            {
                list.Add(pickup);
                if (list == lunars)
                    refreshLunars = true;
            }
            if (refreshLunars)
                RebuildLunarCombinedDropList();
            PickupDropTable.RegenerateAll(this);
        }

        public void DisableEquipmentDrop(EquipmentIndex equipmentIndex)
        {
            PickupIndex pickup = PickupCatalog.FindPickupIndex(equipmentIndex);
            availableEquipmentDropList.Remove(pickup);
            availableLunarEquipmentDropList.Remove(pickup);
            availableEquipment.Remove(equipmentIndex);
            RebuildLunarCombinedDropList();
            PickupDropTable.RegenerateAll(this);
        }
    }

    public abstract class PickupDropTable : ScriptableObject
    {
        public static readonly List<PickupDropTable> instancesList = new();

        protected PickupDropTable() => instancesList.Add(this);

        public static void RegenerateAll(Run run) => instancesList.ForEach(t => t.Regenerate(run));

        public abstract void Regenerate(Run run);

        protected abstract WeightedSelection<UniquePickup> Selection { get; }

        // Rolls the table's selection by weight; an empty selection gives none.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UniquePickup GeneratePickup(Xoroshiro128Plus rng)
            => Selection.Count == 0 ? new UniquePickup(PickupIndex.none) : Selection.Evaluate(rng.nextNormalizedFloat);

        protected static void Add(WeightedSelection<UniquePickup> selection, IEnumerable<PickupIndex> pickups, float weight)
        {
            if (weight > 0)
                foreach (PickupIndex pickup in pickups)
                    selection.AddChoice(new UniquePickup(pickup), weight);
        }
    }

    public class BasicPickupDropTable : PickupDropTable
    {
        /// <summary>
        /// Only six weights; the game's table also weighs void and lunar-equipment lists and
        /// filters by required and banned item tags.
        /// </summary>
        public float tier1Weight, tier2Weight, tier3Weight, bossWeight, lunarItemWeight, equipmentWeight;
        public WeightedSelection<UniquePickup> selector = new();
        protected override WeightedSelection<UniquePickup> Selection => selector;
        public override void Regenerate(Run run) => GenerateWeightedSelection(run);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GenerateWeightedSelection(Run run)
        {
            selector.Clear();
            Add(selector, run.availableTier1DropList, tier1Weight);
            Add(selector, run.availableTier2DropList, tier2Weight);
            Add(selector, run.availableTier3DropList, tier3Weight);
            Add(selector, run.availableBossDropList, bossWeight);
            Add(selector, run.availableLunarItemDropList, lunarItemWeight);
            Add(selector, run.availableEquipmentDropList, equipmentWeight);
        }
    }

    public class ArenaMonsterItemDropTable : PickupDropTable
    {
        public WeightedSelection<UniquePickup> selector = new();
        protected override WeightedSelection<UniquePickup> Selection => selector;
        public override void Regenerate(Run run) => GenerateWeightedSelection(run);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GenerateWeightedSelection(Run run)
        {
            selector.Clear();
            Add(selector, run.availableTier1DropList, 0.8f);
            Add(selector, run.availableTier2DropList, 0.2f);
        }
    }

    public class DoppelgangerDropTable : PickupDropTable
    {
        public WeightedSelection<UniquePickup> selector = new();
        protected override WeightedSelection<UniquePickup> Selection => selector;
        public override void Regenerate(Run run) => GenerateWeightedSelection();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GenerateWeightedSelection()
        {
            selector.Clear();
            Add(selector, Run.instance.availableTier2DropList.Concat(Run.instance.availableTier3DropList), 1f);
        }
    }

    public class FreeChestDropTable : PickupDropTable
    {
        public WeightedSelection<UniquePickup> selector = new();
        protected override WeightedSelection<UniquePickup> Selection => selector;
        public override void Regenerate(Run run) => RebuildSelection();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RebuildSelection()
        {
            selector.Clear();
            Add(selector, Run.instance.availableTier1DropList, 1f);
        }
    }

    public class ExplicitPickupDropTable : PickupDropTable
    {
        public PickupIndex[] pickupEntries = new PickupIndex[0];
        public WeightedSelection<UniquePickup> weightedSelection = new();
        protected override WeightedSelection<UniquePickup> Selection => weightedSelection;
        public override void Regenerate(Run run) => GenerateWeightedSelection();

        // The entries are the table's own, whether or not the run has them.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GenerateWeightedSelection()
        {
            weightedSelection.Clear();
            // Every entry weighs 1, where the game's entries carry their own weights.
            Add(weightedSelection, pickupEntries, 1f);
        }
    }

    public class GenericPickupController : MonoBehaviour
    {
        public struct CreatePickupInfo
        {
            public UniquePickup pickup { get; set; }
            public PickupPickerController.Option[] pickerOptions;
        }
    }

    public class PickupPickerController : MonoBehaviour
    {
        public struct Option
        {
            public UniquePickup pickup;
            public bool available;
        }

        /// <summary>
        /// Each option is an independent roll, so the same pickup can appear twice; the game draws
        /// unique drops for the options.
        /// </summary>
        public static Option[] GenerateOptionsFromDropTable(int numOptions, PickupDropTable dropTable, Xoroshiro128Plus rng)
            => Enumerable.Range(0, numOptions).Select(_ => new Option { pickup = dropTable.GeneratePickup(rng), available = true }).ToArray();
    }

    public static class PickupDropletController
    {
        // Every droplet created, in order, so the host can see what came out.
        public static readonly List<GenericPickupController.CreatePickupInfo> created = new();

        /// <summary>
        /// No position or velocity is taken and nothing spawns, while the game's overloads take
        /// both and launch a droplet.
        /// </summary>
        public static void CreatePickupDroplet(GenericPickupController.CreatePickupInfo info) => created.Add(info);

        public static void CreatePickupDroplet(UniquePickup pickup) => created.Add(new GenericPickupController.CreatePickupInfo { pickup = pickup });
    }

    public class BossGroup : MonoBehaviour
    {
        public List<PickupDropTable> bossDropTables = new();
        public List<UniquePickup> bossDrops = new();
        /// <summary>
        /// A fixed seed, so this object's rolls repeat from one process to the next; the game seeds
        /// such generators from the run.
        /// </summary>
        public Xoroshiro128Plus rng = new Xoroshiro128Plus(1);

        // Drops a known boss drop if there is one, else a roll of a boss drop table, else a tier-2 item.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropRewards()
        {
            List<PickupIndex> tier2 = Run.instance.availableTier2DropList;
            // Gives one reward, and a boss drop whenever any is listed; the game drops one per
            // participating player and takes a boss drop only on a successful boss drop chance
            // roll.
            UniquePickup pickup = bossDrops.Count > 0 ? bossDrops[rng.RangeInt(0, bossDrops.Count)]
                : bossDropTables.Count > 0 ? bossDropTables[rng.RangeInt(0, bossDropTables.Count)].GeneratePickup(rng)
                : new UniquePickup(tier2[rng.RangeInt(0, tier2.Count)]);
            PickupDropletController.CreatePickupDroplet(pickup);
        }
    }

    public class EquipmentSlot : MonoBehaviour
    {
        public PickupDropTable bossHunterDropTable;
        public Xoroshiro128Plus rng = new Xoroshiro128Plus(2);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FireBossHunter()
        {
            // Rolls and drops with no boss target, where the game's version also needs a targeted
            // boss, which it kills.
            UniquePickup pickup = bossHunterDropTable.GeneratePickup(rng);
            PickupDropletController.CreatePickupDroplet(pickup);
            return true;
        }
    }

    public class HalcyoniteShrineInteractable : MonoBehaviour
    {
        public int rewardOptionCount = 3;
        public PickupDropTable dropTable, halcyoniteDropTableTier3;
        public Xoroshiro128Plus rng = new Xoroshiro128Plus(3);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropRewards()
        {
            GenericPickupController.CreatePickupInfo info = default;
            info.pickup = dropTable.GeneratePickup(rng);
            info.pickerOptions = PickupPickerController.GenerateOptionsFromDropTable(rewardOptionCount, dropTable, rng);
            PickupDropletController.CreatePickupDroplet(info);
        }
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        public string displayName;
        public string GetDisplayName() => displayName;
    }

    public class CharacterMaster : MonoBehaviour
    {
        public PlayerCharacterMasterController playerCharacterMasterController;
    }

    public class NetworkUIPromptController : MonoBehaviour
    {
        public CharacterMaster currentParticipantMaster;
    }

    public class CraftingController : MonoBehaviour
    {
        public class Recipe
        {
            public PickupIndex result;
        }

        public Recipe bestFitRecipe;
        public NetworkUIPromptController networkUIPromptController;

        // Crafts the recipe's result for the participant, as a droplet.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnConfirmServer() => PickupDropletController.CreatePickupDroplet(new UniquePickup(bestFitRecipe.result));
    }

    public static class Chat
    {
        public static readonly List<string> log = new();

        public abstract class ChatMessageBase
        {
            public abstract string ConstructChatString();
        }

        public class SimpleChatMessage : ChatMessageBase
        {
            public string baseToken;
            /// <summary>
            /// No parameter tokens are formatted in, while the game's SimpleChatMessage fills its
            /// paramTokens into the string.
            /// </summary>
            public override string ConstructChatString() => Language.GetString(baseToken);
        }

        // Shows the line to every player: recorded and printed.
        public static void SendBroadcastChat(ChatMessageBase message)
        {
            string line = message.ConstructChatString();
            log.Add(line);
            Debug.Log(line);
        }
    }

    public class RuleChoiceDef
    {
        public string localName;
        public string tooltipBodyToken;
        public Color tooltipNameColor;
        public string spritePath;
    }

    public class RuleDef
    {
        public string globalName;
        public int globalIndex;
        public bool hideLobbyDisplay;
        public readonly List<RuleChoiceDef> choices = new();

        // Choice 0 is On and choice 1 is Off.
        public RuleDef(string globalName)
        {
            this.globalName = globalName;
            choices.Add(new RuleChoiceDef { localName = "On" });
            choices.Add(new RuleChoiceDef { localName = "Off" });
        }

        public RuleChoiceDef FindChoice(string choiceName) => choices.Find(c => c.localName == choiceName);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RuleDef FromItem(ItemIndex itemIndex) => new RuleDef("Items." + ItemCatalog.GetItemDef(itemIndex).name);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RuleDef FromEquipment(EquipmentIndex equipmentIndex) => new RuleDef("Equipment." + EquipmentCatalog.GetEquipmentDef(equipmentIndex).name);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RuleDef FromDrone(DroneIndex droneIndex) => new RuleDef("Drones." + DroneCatalog.GetDroneDef(droneIndex).name);
    }

    public class RuleCategoryDef
    {
        public string displayToken, subtitleToken;
        public readonly List<RuleDef> children = new();
    }

    public static class RuleCatalog
    {
        public static readonly List<RuleDef> allRuleDefs = new();
        public static readonly List<RuleCategoryDef> allCategoryDefs = new();

        // The stand-in's convar for showing hidden test items is on.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HiddenTestItemsConvar() => true;

        public static RuleDef FindRuleDef(string ruleName) => allRuleDefs.Find(r => r.globalName == ruleName);

        // Builds a rule for each item, equipment and drone; hidden test items only while the convar says so.
        internal static void Init()
        {
            // Only item, equipment and drone rules are built; the game's catalog also holds
            // difficulty and artifact rules.
            RuleCategoryDef items = new RuleCategoryDef { displayToken = "RULE_HEADER_ITEMSANDEQUIPMENT", subtitleToken = "RULE_HEADER_ITEMSANDEQUIPMENT_SUBTITLE" };
            RuleCategoryDef drones = new RuleCategoryDef { displayToken = "RULE_HEADER_DRONES" };
            items.children.AddRange(ItemCatalog.allItemDefs.Where(d => !d.hidden || HiddenTestItemsConvar()).Select(d => RuleDef.FromItem(d.itemIndex)));
            items.children.AddRange(EquipmentCatalog.allEquipment.Select(RuleDef.FromEquipment));
            drones.children.AddRange(DroneCatalog.droneDefs.Select(d => RuleDef.FromDrone(d.droneIndex)));
            allCategoryDefs.AddRange(new[] { items, drones });
            allRuleDefs.AddRange(items.children.Concat(drones.children));
            for (int i = 0; i < allRuleDefs.Count; i++)
                allRuleDefs[i].globalIndex = i;
        }
    }

    public class LocalUser
    {
    }

    public static class LocalUserManager
    {
        public static readonly List<LocalUser> readOnlyLocalUsersList = new();

        public static LocalUser GetFirstLocalUser() => readOnlyLocalUsersList.FirstOrDefault();

        // A local user signing in; the lobby's ballot keeper hears of it.
        public static LocalUser SignIn()
        {
            LocalUser user = new LocalUser();
            readOnlyLocalUsersList.Add(user);
            PreGameRuleVoteController.LocalUserBallotPersistenceManager.OnLocalUserSignIn(user);
            return user;
        }
    }

    public class PreGameRuleVoteController : MonoBehaviour
    {
        public struct Vote
        {
            public int choiceValue;
        }

        // A fresh ballot has no vote (-1) on any rule.
        public static Vote[] CreateBallot() => Enumerable.Repeat(new Vote { choiceValue = -1 }, RuleCatalog.allRuleDefs.Count).ToArray();

        public static class LocalUserBallotPersistenceManager
        {
            public static readonly Dictionary<LocalUser, Vote[]> votesCache = new();

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void OnLocalUserSignIn(LocalUser localUser) => votesCache[localUser] = CreateBallot();
        }
    }

    public class RuleCategoryController : MonoBehaviour
    {
        public RuleCategoryDef currentCategory;
        public List<RuleDef> rulesToDisplay = new();
        public GameObject popoutPanelInstance;
        private GridLayoutGroup popoutGrid;

        public void SetData(RuleCategoryDef category)
        {
            currentCategory = category;
            rulesToDisplay = category.children.Where(r => !r.hideLobbyDisplay).ToList();
            SetupGridVoteDisplayPopout();
        }

        // Builds the popout panel: Canvas/Main holds the vote grid.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetupGridVoteDisplayPopout()
        {
            popoutPanelInstance = new GameObject("PopoutPanel");
            popoutPanelInstance.AddComponent<RectTransform>();
            GameObject canvas = new GameObject("Canvas");
            canvas.transform.SetParent(popoutPanelInstance.transform);
            GameObject main = new GameObject("Main");
            main.transform.SetParent(canvas.transform);
            main.AddComponent<GridLayoutGroup>();
            popoutGrid = main.transform.GetComponent<GridLayoutGroup>();
        }
    }

    public static class RoR2Content
    {
        public static class Items
        {
            public static ItemDef ShinyPearl;
        }
    }

    public static class RoR2Application
    {
        public static event Action onLoad;

        // The game loads its content: the catalogs, then the rule catalog, then onLoad.
        public static void Load()
        {
            GameContent.Load();
            RuleCatalog.Init();
            onLoad?.Invoke();
        }
    }

    // The stand-in's own content set.
    internal static class GameContent
    {
        public const string BossTableKey = "e8e31c877dc522b4b98af0137822dd9b";
        public const string ButtonPrefabKey = "UI/GenericButton.prefab";

        private static string Token(string kind, string name, string english)
        {
            string token = $"{kind}_{name.ToUpperInvariant()}_NAME";
            Language.english[token] = english;
            return token;
        }

        internal static void Load()
        {
            ItemTier[] tiers = { ItemTier.Tier1, ItemTier.Tier2, ItemTier.Tier3, ItemTier.Lunar, ItemTier.Boss, ItemTier.Consumed };
            ItemTierCatalog.itemTierDefs = tiers.Select((t, i) => new ItemTierDef
            {
                tier = t, isDroppable = t != ItemTier.Consumed, darkColorIndex = ColorCatalog.ColorIndex.Tier1ItemDark + Math.Min(i, 4),
            }).ToArray();
            UnlockableDef clover = new UnlockableDef { name = "Items.Clover" };
            (string name, string english, ItemTier tier)[] items =
            {
                ("Syringe", "Soldier's Syringe", ItemTier.Tier1), ("Gasoline", "Gasoline", ItemTier.Tier1),
                ("Mushroom", "Bustling Fungus", ItemTier.Tier1), ("Wisp", "Will-o'-the-wisp", ItemTier.Tier2),
                ("ChargeCell", "Fuel Cell", ItemTier.Tier2), ("Guillotine", "Old Guillotine", ItemTier.Tier2),
                ("Behemoth", "Brilliant Behemoth", ItemTier.Tier3), ("Clover", "57 Leaf Clover", ItemTier.Tier3),
                ("ShapedGlass", "Shaped Glass", ItemTier.Lunar), ("Knurl", "Titanic Knurl", ItemTier.Boss),
                ("EmptyBottle", "Empty Bottle", ItemTier.Consumed), ("ShinyPearl", "Irradiant Pearl", ItemTier.NoTier),
                ("TestItem", "Test Item", ItemTier.NoTier),
            };
            ItemCatalog.allItemDefs = items.Select((t, i) => new ItemDef
            {
                name = t.name, itemIndex = (ItemIndex)i, tier = t.tier, nameToken = Token("ITEM", t.name, t.english),
                pickupToken = $"ITEM_{t.name.ToUpperInvariant()}_PICKUP", hidden = t.name == "TestItem",
                unlockableDef = t.name == "Clover" ? clover : null,
            }).ToArray();
            RoR2Content.Items.ShinyPearl = ItemCatalog.allItemDefs[11];

            (string name, string english, bool lunar)[] equipment = { ("Saw", "Sawmerang", false), ("FuelArray", "Fuel Array", false), ("Meteor", "Glowing Meteorite", true) };
            EquipmentCatalog.equipmentDefs = equipment.Select((t, i) => new EquipmentDef
            {
                name = t.name, equipmentIndex = (EquipmentIndex)i, isLunar = t.lunar, nameToken = Token("EQUIPMENT", t.name, t.english),
                pickupToken = $"EQUIPMENT_{t.name.ToUpperInvariant()}_PICKUP",
            }).ToArray();

            (string name, string english, ItemTier tier)[] drones = { ("GunnerDrone", "Gunner Drone", ItemTier.Tier1), ("HealingDrone", "Healing Drone", ItemTier.Tier2) };
            DroneCatalog.droneDefs = drones.Select((t, i) => new DroneDef
            {
                name = t.name, droneIndex = (DroneIndex)i, tier = t.tier, nameToken = Token("DRONE", t.name, t.english),
                pickupToken = $"DRONE_{t.name.ToUpperInvariant()}_PICKUP",
            }).ToArray();

            PickupCatalog.allPickups = ItemCatalog.allItemDefs.Select(d => new PickupDef
            {
                internalName = "ItemIndex." + d.name, nameToken = d.nameToken, itemIndex = d.itemIndex, unlockableDef = d.unlockableDef,
                baseColor = ColorCatalog.GetColor(ItemTierCatalog.GetItemTierDef(d.tier)?.darkColorIndex ?? ColorCatalog.ColorIndex.Tier1Item),
            }).Concat(EquipmentCatalog.equipmentDefs.Select(d => new PickupDef
            {
                internalName = "EquipmentIndex." + d.name, nameToken = d.nameToken, equipmentIndex = d.equipmentIndex, baseColor = ColorCatalog.GetColor(d.colorIndex),
            })).ToArray();
            for (int i = 0; i < PickupCatalog.allPickups.Length; i++)
                PickupCatalog.allPickups[i].pickupIndex = new PickupIndex(i);

            new BasicPickupDropTable { name = "dtDuplicatorTier1", tier1Weight = 1 };
            new BasicPickupDropTable { name = "dtChest1", tier1Weight = 0.8f, tier2Weight = 0.2f, equipmentWeight = 0.1f };
            new BasicPickupDropTable { name = "dtTier3Item", tier3Weight = 1 };
            Addressables.assets[BossTableKey] = new BasicPickupDropTable { name = "dtBossItem", bossWeight = 1 };
            new ExplicitPickupDropTable
            {
                name = "dtBossExplicit",
                pickupEntries = new[] { PickupCatalog.FindPickupIndex(ItemCatalog.FindItemIndex("Knurl")), PickupCatalog.FindPickupIndex(ItemCatalog.FindItemIndex("Behemoth")) },
            };
            new ArenaMonsterItemDropTable { name = "dtArena" };
            new DoppelgangerDropTable { name = "dtDoppelganger" };
            new FreeChestDropTable { name = "dtFreeChest" };

            GameObject button = new GameObject("GenericButton");
            button.AddComponent<HGButton>();
            new GameObject("Text").transform.SetParent(button.transform);
            Addressables.assets[ButtonPrefabKey] = button;
        }
    }
}

namespace RoR2.Networking
{
    /// <summary>
    /// An empty MonoBehaviour, while the game's NetworkUser is a NetworkBehaviour.
    /// </summary>
    public class NetworkUser : MonoBehaviour
    {
    }
}

namespace RoR2.UI
{
    /// <summary>
    /// A bare MonoBehaviour with its own onClick; in the game HGButton derives from Unity's Button
    /// through MPButton.
    /// </summary>
    public class HGButton : MonoBehaviour
    {
        public UnityEvent onClick = new();
        public bool selectOnPointerEnter = true;
    }

    public class HGTextMeshProUGUI : TMPro.TextMeshProUGUI
    {
    }
}
