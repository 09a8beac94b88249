// Stand-in for the game the networked check runs in (GameNetcodeStuff and its global types): items that
// players grab into their slots, the round's players and the local player.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class Item : ScriptableObject
{
    public string itemName;
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public PlayerControllerB playerHeldBy;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void GrabItem()
    {
    }
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;
    public PlayerControllerB[] allPlayerScripts;
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public GrabbableObject[] ItemSlots = new GrabbableObject[4];
        public ulong playerClientId;

        // The game's grab: the holder is set and GrabItem runs now; the item lands in a free slot a frame
        // later.
        public void GrabObject(GrabbableObject item)
        {
            item.playerHeldBy = this;
            item.GrabItem();
            StartCoroutine(PutInSlot(item));
        }

        private IEnumerator PutInSlot(GrabbableObject item)
        {
            yield return null;
            int slot = Array.IndexOf(ItemSlots, null);
            if (slot >= 0)
                ItemSlots[slot] = item;
        }

        public void DestroyItemInSlotAndSync(int itemSlot)
        {
            GrabbableObject item = ItemSlots[itemSlot];
            ItemSlots[itemSlot] = null;
            item.NetworkObject.Despawn();
        }
    }
}
