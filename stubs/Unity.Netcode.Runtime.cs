// A plain stand-in for Netcode for GameObjects (Unity.Netcode.Runtime): the network manager's role.
using UnityEngine;

namespace Unity.Netcode;

public sealed class NetworkManager : MonoBehaviour
{
    public NetworkManager() => Singleton = this;

    /// <summary>The last network manager made.</summary>
    public static NetworkManager Singleton { get; private set; }

    /// <summary>True on the server, which includes the host; set by the game.</summary>
    public bool IsServer { get; set; }
}
