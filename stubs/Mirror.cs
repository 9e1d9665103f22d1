// Stand-in for Mirror in host mode: this process is the server and its one local client; every other client
// is a connection on the server whose own process is not simulated. Commands and RPCs run where they are
// called, which is right on a host, but a TargetRpc aimed at a remote client runs on this process's local
// player. Left out: transports, serialization, client-side spawning, disconnects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Mirror
{
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    public class CommandAttribute : Attribute { }
    public class ClientRpcAttribute : Attribute { }
    public class TargetRpcAttribute : Attribute { }
    public class ServerAttribute : Attribute { }

    public class NetworkConnection
    {
        public NetworkIdentity identity;
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
        public int connectionId;
    }

    public static class NetworkClient
    {
        public static NetworkConnection connection;
    }

    public static class NetworkServer
    {
        public static bool active;
        public static Dictionary<uint, NetworkIdentity> spawned = new();

        public static void AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            conn.identity = player.GetComponent<NetworkIdentity>();
            conn.identity.connectionToClient = conn;
            Spawn(conn.identity);
        }

        internal static void Spawn(NetworkIdentity identity)
        {
            identity.netId = (uint)spawned.Count + 1;
            spawned[identity.netId] = identity;
            foreach (var b in identity.gameObject.components.OfType<NetworkBehaviour>()) b.OnStartServer();
        }
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public uint netId;
        public NetworkConnectionToClient connectionToClient;
        public bool isLocalPlayer => connectionToClient != null && connectionToClient == NetworkClient.connection;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => NetworkServer.active;
        public bool isLocalPlayer => GetComponent<NetworkIdentity>().isLocalPlayer;
        public virtual void OnStartServer() { }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        int connections;
        readonly Dictionary<(NetworkBehaviour, FieldInfo), object> delivered = new();

        void Awake()
        {
            singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        public void StartHost()
        {
            NetworkServer.active = true;
            StartClient();
        }

        // The first connection is the host's local client.
        public void StartClient()
        {
            var conn = new NetworkConnectionToClient { connectionId = connections++ };
            NetworkClient.connection ??= conn;
            OnServerAddPlayer(conn);
        }

        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn) { }

        public void ServerChangeScene(string newSceneName)
        {
            SceneManager.LoadScene(newSceneName);
            foreach (var identity in Object.FindObjectsOfType<NetworkIdentity>().Where(i => i.netId == 0)) NetworkServer.Spawn(identity);
        }

        // Delivers SyncVars once a frame: a changed field calls its hook with the old and the new value.
        void LateUpdate()
        {
            foreach (var b in NetworkServer.spawned.Values.SelectMany(i => i.gameObject.components.OfType<NetworkBehaviour>()))
                foreach (var f in b.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var sync = f.GetCustomAttribute<SyncVarAttribute>();
                    if (sync == null) continue;
                    var value = f.GetValue(b);
                    if (delivered.TryGetValue((b, f), out var old) && !Equals(old, value) && sync.hook != null)
                        f.DeclaringType.GetMethod(sync.hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(b, new[] { old, value });
                    delivered[(b, f)] = value;
                }
        }
    }
}
