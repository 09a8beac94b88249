/*
 * Carries a two-step exchange: the owning client reports an item's network id, and the host checks
 * the report and tells only that client to destroy the item. The host acts only if the object
 * exists, is an item, sits in a slot of the reporting player and carries a blacklisted itemName.
 * The client then destroys the item from its local player's slot if it is still there. Init must
 * run before either send method is used.
 */
using System.Linq;
using Unity.Netcode;
using LethalNetworkAPI;

namespace ItemBlacklist
{
    public static class ItemBlacklistNetworking
    {
        /// <summary>
        /// Both payloads carry only a network object id.
        /// </summary>
        public class ItemPickup
        {
            public ulong networkObjectId;
        }
        public class DestroyItem
        {
            public ulong networkObjectId;
        }

        public static LNetworkMessage<ItemPickup> ItemPickupMessage;
        public static LNetworkMessage<DestroyItem> DestroyItemMessage;

        public static void Init()
        {
            // OnItemPickup is passed as the server-side handler, while DestroyItem gets only a
            // client-side handler.
            ItemPickupMessage = LNetworkMessage<ItemPickup>.Create("ItemPickup", OnItemPickup);
            DestroyItemMessage = LNetworkMessage<DestroyItem>.Create("DestroyItem", null, OnDestroyItem);
        }

        private static void OnItemPickup(ItemPickup message, ulong senderClientId)
        {
            if(!NetworkManager.Singleton.IsHost)
                return; // Not host
            if(ItemBlacklist.Instance == null)
                return;
            if(StartOfRound.Instance == null)
                return; // Server not initialized yet

            if(!NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(message.networkObjectId, out var networkObject))
            {
                ItemBlacklist.Logger.LogWarning($"Could not find NetworkObject {message.networkObjectId}.");
                return;
            }

            var grabbable = networkObject.GetComponent<GrabbableObject>();
            if(grabbable == null || grabbable.itemProperties == null)
                return; // Not an item

            // Finds the reporting player by matching senderClientId against playerClientId.
            var player = StartOfRound.Instance.allPlayerScripts.FirstOrDefault(p => p.playerClientId == senderClientId);
            if(player == null)
                return; // Invalid client

            // Only items held in the sender's own slots are acted on.
            if(!player.ItemSlots.Contains(grabbable)) // Player doesn't have this item
            {
                ItemBlacklist.Logger.LogWarning($"Client {senderClientId} reported " +
                            $"NetworkObject {message.networkObjectId}, " +
                            $"but it isn't in their inventory.");
                return;
            }

            var itemName = grabbable.itemProperties.itemName;
            // Re-reads the host's blacklist instead of relying on the client's check, ignoring
            // case, so "KEY" matches the entry "key".
            var blacklist = ItemBlacklist.Config.blacklist.Value.Split(',').Select(s =>s.Trim().ToLowerInvariant()).ToArray();
            if(!blacklist.Contains(itemName, System.StringComparer.OrdinalIgnoreCase))
                return; // Item isn't blacklisted
            
            ItemBlacklist.Logger.LogDebug($"Validated blacklisted item {itemName} " +
                $"({message.networkObjectId}) " +
                $"for client {senderClientId}.");
            // The destroy message goes back to the reporting client only.
            SendDestroyItem(senderClientId, message.networkObjectId);
        }

        private static void OnDestroyItem(DestroyItem message)
        {
            if(!NetworkManager.Singleton.IsListening)
                return; // Not connected to network
            
            var player = GameNetworkManager.Instance.localPlayerController;
            if(player == null)
                return; // Not a player yet

            if(!NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(message.networkObjectId, out var networkObject))
            {
                ItemBlacklist.Logger.LogWarning($"Could not find NetworkObject {message.networkObjectId} on client.");
                return;
            }

            var grabbable = networkObject.GetComponent<GrabbableObject>();
            if(grabbable == null)
                return; // Not a GrabbableObject

            // The item may have moved or been dropped since the report, so its current slot is
            // looked up again for DestroyItemInSlotAndSync.
            var index = System.Array.IndexOf(player.ItemSlots, grabbable);
            if(index < 0) // Player doesn't have this item
            {
                ItemBlacklist.Logger.LogWarning($"Blacklisted item {message.networkObjectId} " +
                            $"was no longer in the player's inventory.");
                return;
            }

            ItemBlacklist.Logger.LogDebug($"Destroying blacklisted item " +
                $"{grabbable.itemProperties.itemName} in slot {index}.");
            player.DestroyItemInSlotAndSync(index);
        }

        public static void SendItemPickup(ulong networkObjectId)
        {
            // Does nothing when not connected.
            if(!NetworkManager.Singleton.IsListening)
                return; // Not connected to network

            ItemPickupMessage.SendServer(new ItemPickup { 
                networkObjectId = networkObjectId 
            });
        }

        private static void SendDestroyItem(ulong clientId, ulong networkObjectId)
        {
            DestroyItemMessage.SendClient(new DestroyItem { 
                networkObjectId = networkObjectId 
            }, clientId);
        }
    }
}
