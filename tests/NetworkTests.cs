/*
 * Checks the item blacklist's networking on a fresh session built for every test: a listening
 * host, a player owned by client 0 that is also the local player, and the StartOfRound and
 * GameNetworkManager singletons pointing at that player. Items are spawned with a name for the
 * list to match and grabbed, then coroutines are stepped with Frames. Assertions read whether the
 * item is destroyed, which slot holds it and what the console printed. Several tests call
 * ItemBlacklistNetworking directly to feed the host reports and the client destroy orders.
 */
using System.Linq;
using GameNetcodeStuff;
using ItemBlacklist;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A stand-in session whose local player (client 0) is the host; the list is "Shovel , Key".
    /// </summary>
    public class NetworkTests
    {
        private readonly PlayerControllerB player;

        public NetworkTests()
        {
            Game.Output();
            // A new manager for each test, so spawned objects registered by earlier tests are
            // gone, while NetworkObject ids keep counting up across tests.
            NetworkManager.Singleton = new NetworkManager { IsHost = true, IsListening = true };
            player = Spawn<PlayerControllerB>("Player", 0);
            StartOfRound.Instance = new GameObject("StartOfRound").AddComponent<StartOfRound>();
            StartOfRound.Instance.allPlayerScripts = new[] { player };
            GameNetworkManager.Instance = new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
            GameNetworkManager.Instance.localPlayerController = player;
        }

        private static T Spawn<T>(string name, ulong owner) where T : NetworkBehaviour
        {
            // The NetworkObject is added and spawned before T, so T is created on an object that
            // already has its id and owner.
            GameObject go = new GameObject(name);
            go.AddComponent<NetworkObject>().OwnerClientId = owner;
            go.GetComponent<NetworkObject>().Spawn();
            return go.AddComponent<T>();
        }

        private static GrabbableObject Item(string name)
        {
            GrabbableObject item = Spawn<GrabbableObject>(name, 0);
            // itemName is the name checked against the config's Shovel , Key list.
            item.itemProperties = new Item { itemName = name };
            return item;
        }

        /// <summary>
        /// Each frame steps every running coroutine once.
        /// </summary>
        private static void Frames(int count) => Enumerable.Range(0, count).ToList().ForEach(_ => MonoBehaviour.StepFrame());

        [Fact]
        public void GrabbedBlacklistedItemIsDestroyedInItsSlot()
        {
            // Debug mode makes unlisted items log a Detected item line; it is turned off again
            // before the asserts.
            ItemBlacklist.ItemBlacklist.Config.debugMode.Value = true;
            GrabbableObject key = Item("Key"), flashlight = Item("Flashlight");
            player.GrabObject(key);
            player.GrabObject(flashlight);
            Frames(3);
            ItemBlacklist.ItemBlacklist.Config.debugMode.Value = false;

            // key == null holds because the stub reports destroyed objects as null; the key is
            // gone from the slots while the flashlight stays.
            Assert.True(key == null && !player.ItemSlots.Contains(key) && player.ItemSlots.Contains(flashlight));
            Assert.Contains("Detected item. itemName: Flashlight", Game.Output());
        }

        [Fact]
        public void OnlyTheOwnerReportsAndOnlyFromItsSlots()
        {
            // Client 1 is not local, so its grab of a listed key is never reported and the key
            // stays in its slots.
            PlayerControllerB other = Spawn<PlayerControllerB>("Other", 1);
            GrabbableObject key = Item("key");
            other.GrabObject(key);
            Frames(6);
            Assert.Contains(key, other.ItemSlots);
            Assert.DoesNotContain("inventory", Game.Output());

            // A one-slot inventory already holding a Shovel leaves no slot for the grabbed Key, so
            // the report finds the key missing.
            player.ItemSlots = new[] { Item("Shovel") };
            GrabbableObject lost = Item("Key");
            player.GrabObject(lost);
            Frames(8);
            Assert.Contains("Blacklisted item Key  was not found in the player's inventory.", Game.Output());
        }

        [Fact]
        public void HostIgnoresReportsItCannotConfirm()
        {
            GrabbableObject key = Item("Key"), flashlight = Item("Flashlight");
            // Only the flashlight is in a slot, so the host rejects the key report; the flashlight
            // report passes, and id 999 is unknown.
            player.ItemSlots[0] = flashlight;
            ItemBlacklistNetworking.SendItemPickup(key.NetworkObjectId);
            Assert.Contains($"reported NetworkObject {key.NetworkObjectId}, but it isn't in their inventory.", Game.Output());
            ItemBlacklistNetworking.SendItemPickup(flashlight.NetworkObjectId);
            ItemBlacklistNetworking.SendItemPickup(999);
            Assert.Contains("Could not find NetworkObject 999.", Game.Output());

            // With the key now slotted, reports still do nothing while this side is not host or
            // not listening, and both items survive.
            player.ItemSlots[1] = key;
            NetworkManager.Singleton.IsHost = false;
            ItemBlacklistNetworking.SendItemPickup(key.NetworkObjectId);
            NetworkManager.Singleton.IsHost = true;
            NetworkManager.Singleton.IsListening = false;
            ItemBlacklistNetworking.SendItemPickup(key.NetworkObjectId);
            Assert.True(flashlight && key);
        }

        [Fact]
        public void ClientIgnoresOrdersForItemsNoLongerInItsSlots()
        {
            GrabbableObject key = Item("Key");
            // An order to client 0 for an item outside its slots is logged and not carried out.
            ItemBlacklistNetworking.DestroyItemMessage.SendClient(new ItemBlacklistNetworking.DestroyItem { networkObjectId = key.NetworkObjectId }, 0);
            Assert.Contains($"Blacklisted item {key.NetworkObjectId} was no longer in the player's inventory.", Game.Output());
            Assert.True(key);
        }
    }
}
