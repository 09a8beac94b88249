// Stand-in for LethalNetworkAPI's named messages. Every handler lives in this one process: a message sent
// to the server reaches the server handler with the sender's client id, one sent to a client reaches the
// client handler when that client is this one.
using System;
using Unity.Netcode;

namespace LethalNetworkAPI
{
    public class LNetworkMessage<T>
    {
        private Action<T, ulong> onServerReceived;
        private Action<T> onClientReceived;

        public static LNetworkMessage<T> Create(string identifier, Action<T, ulong> onServerReceived = null, Action<T> onClientReceived = null)
            => new LNetworkMessage<T> { onServerReceived = onServerReceived, onClientReceived = onClientReceived };

        public void SendServer(T data) => onServerReceived?.Invoke(data, NetworkManager.Singleton.LocalClientId);

        public void SendClient(T data, ulong clientId)
        {
            if (clientId == NetworkManager.Singleton.LocalClientId)
                onClientReceived?.Invoke(data);
        }
    }
}
