// Stand-in for Unity.Netcode: the network manager of this session, spawned objects by id, ownership.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager
    {
        public static NetworkManager Singleton;
        public bool IsHost;
        public bool IsListening;
        public ulong LocalClientId;
        public NetworkSpawnManager SpawnManager = new();
    }

    public class NetworkSpawnManager
    {
        public readonly Dictionary<ulong, NetworkObject> SpawnedObjects = new();
    }

    public class NetworkObject : MonoBehaviour
    {
        private static ulong nextId = 1;
        public ulong NetworkObjectId;
        public ulong OwnerClientId;

        /// <summary>
        /// Registers under the next id in any session state; Netcode only lets a listening server
        /// spawn.
        /// </summary>
        public void Spawn()
        {
            NetworkObjectId = nextId++;
            NetworkManager.Singleton.SpawnManager.SpawnedObjects[NetworkObjectId] = this;
        }

        public void Despawn()
        {
            NetworkManager.Singleton.SpawnManager.SpawnedObjects.Remove(NetworkObjectId);
            Destroy(gameObject);
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
        public ulong NetworkObjectId => NetworkObject.NetworkObjectId;
        public bool IsOwner => NetworkObject.OwnerClientId == NetworkManager.Singleton.LocalClientId;
    }
}
