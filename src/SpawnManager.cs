/*
 * Moves client-owned objects onto spawn points from the server. When the server starts, a
 * coroutine polls the spawned objects until one owned by a client appears, then calls
 * FindAndTeleportPlayers, which pressing T also calls. That method rebuilds allPlayers, pairs the
 * i-th player with the i-th spawn point, moves each on the server and then sends the same pose to
 * the owning client through a TargetRpc.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class SpawnManager : NetworkBehaviour
{
    /// <summary>
    /// Rebuilt on every search, where any spawned object with a connection to a client counts as a
    /// player.
    /// </summary>
    public List<NetworkIdentity> allPlayers = new();
    [Tooltip("Точки спавна (сколько есть — столько и будет использовано)")]
    public Transform[] spawnPoints;
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.T)) FindAndTeleportPlayers();
    }
    public override void OnStartServer()
    {
        base.OnStartServer();
        StartCoroutine(WaitForPlayersAndTeleport());
    }

    private IEnumerator WaitForPlayersAndTeleport()
    {
        // Checks again every 0.1 seconds until at least one client-owned object exists, clearing
        // the list each pass so no entry is added twice.
        while (allPlayers.Count < 1)
        {
            allPlayers.Clear();
            foreach (var identity in NetworkServer.spawned.Values)
            {
                if (identity != null && identity.connectionToClient != null)
                {
                    allPlayers.Add(identity);
                }
            }
            Debug.Log($"Текущие игроки: {allPlayers.Count}. Ожидание подключения...");
            yield return new WaitForSeconds(0.1f);
        }
        FindAndTeleportPlayers();
    }

    [Server]
    public void FindAndTeleportPlayers()
    {
        Debug.Log($"FindAndTeleportPlayers");
        allPlayers.Clear();
        foreach (var identity in NetworkServer.spawned.Values)
        {
            if (identity != null && identity.connectionToClient != null)
            {
                allPlayers.Add(identity);
            }
        }
        Debug.Log($"Найдено игроков: {allPlayers.Count}");

        if (spawnPoints == null || spawnPoints.Length == 0)
        {
            Debug.LogWarning("SpawnManager: нет точек спавна!");
            return;
        }

        // Only the shorter side is paired, e.g. 5 players and 3 points move just the first three
        // players.
        int count = Mathf.Min(allPlayers.Count, spawnPoints.Length);
        for (int i = 0; i < count; i++)
        {
            ServerTeleportPlayer(allPlayers[i], spawnPoints[i]);
        }

        if (allPlayers.Count > spawnPoints.Length)
        {
            Debug.LogWarning($"SpawnManager: игроков ({allPlayers.Count}) больше, чем точек спавна ({spawnPoints.Length}). Остальные игроки не телепортированы.");
        }
    }

    [Server]
    void ServerTeleportPlayer(NetworkIdentity playerIdentity, Transform spawnPoint)
    {
        Debug.Log($"ServerTeleportPlayer for {playerIdentity.netId}");
        if (playerIdentity == null || spawnPoint == null) return;
        // The controller is turned off while the transform is set, because an enabled
        // CharacterController can override a direct position change.
        playerIdentity.GetComponent<CharacterController>().enabled = false;
        playerIdentity.transform.position = spawnPoint.position;
        playerIdentity.transform.rotation = spawnPoint.rotation;
        playerIdentity.GetComponent<CharacterController>().enabled = true;
        if (playerIdentity.connectionToClient != null)
        {
            // The owning client is sent the same position and rotation to apply to its own copy.
            TargetTeleportPlayer(playerIdentity.connectionToClient, spawnPoint.position, spawnPoint.rotation);
        }
    }

    [TargetRpc]
    private void TargetTeleportPlayer(NetworkConnection target, Vector3 position, Quaternion rotation)
    {
        Debug.Log($"TargetTeleportPlayer (client side)");
        // A TargetRpc runs only on the client that owns the connection, so the player is read from
        // that client's own connection.
        var localIdentity = NetworkClient.connection?.identity;
        if (localIdentity != null)
        {
            // Останавливаем движение через CharacterController на время переноса
            localIdentity.gameObject.GetComponent<CharacterController>().enabled = false;
            localIdentity.transform.position = position;
            localIdentity.transform.rotation = rotation;
            localIdentity.gameObject.GetComponent<CharacterController>().enabled = true;
        }
        else
        {
            Debug.LogWarning("TargetTeleportPlayer: локальная identity ещё недоступна на клиенте.");
        }
    }

}
