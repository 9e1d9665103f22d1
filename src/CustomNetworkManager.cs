/*
 * Spawns one networked player object per joining client while the Steam lobby scene is active.
 * Each spawn is capped by the current Steam lobby member count and given a sequential index. The
 * index also picks which lobby member's Steam ID the player receives. GamePlayers holds the
 * spawned players, and its Count drives both the cap and the next index. StartGame moves the
 * server and its clients to another scene.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using Mirror;
using UnityEngine.SceneManagement;

public class CustomNetworkManager : NetworkManager
{
    [SerializeField] private PlayerObjectController GamePlayerPrefab;

    /// <summary>
    /// Only OnServerAddPlayer adds to this list, and always after a successful spawn, so Count
    /// equals the index the next player will get.
    /// </summary>
    public List<PlayerObjectController> GamePlayers { get; } = new List<PlayerObjectController>();

    public override void OnServerAddPlayer(NetworkConnectionToClient conn)
    {

        // Проверка на null для SteamLobby.Instance
        if (SteamLobby.Instance == null || SteamLobby.Instance.CurrentLobbyID == 0)
        {
            DebugConsole.Instance.HandleLog($"SteamLobby не инициализирован или lobbyID отсутствует.", "#FFFFFF");
            return;
        }

        // Cap on spawns: with 3 lobby members and 3 players already in GamePlayers, a fourth
        // connection is logged and gets no player object.
        int RealPlayerCount = SteamMatchmaking.GetNumLobbyMembers((CSteamID)SteamLobby.Instance.CurrentLobbyID);

        // Проверка, не превышает ли индекс игрока количество участников
        if (GamePlayers.Count >= RealPlayerCount)
        {
            DebugConsole.Instance.HandleLog($"Индекс игрока превышает количество участников в лобби.", "#FFFFFF");
            return;
        }

       
        // In any other scene the connection gets no player and nothing is logged.
        if(SceneManager.GetActiveScene().name == "Lobby")
        {
            PlayerObjectController GamePlayerInstance = Instantiate(GamePlayerPrefab);

            GamePlayerInstance.ConnectionID = conn.connectionId;
            GamePlayerInstance.PlayerIDNumber = GamePlayers.Count;
            // The Steam ID is that of the lobby member at the same index, so the third spawned
            // player (index 2) takes lobby member 2.
            GamePlayerInstance.PlayerSteamID = (ulong)SteamMatchmaking.GetLobbyMemberByIndex((CSteamID)SteamLobby.Instance.CurrentLobbyID, GamePlayers.Count);
            DebugConsole.Instance.HandleLog($"PlayerSteamID:   {GamePlayerInstance.PlayerSteamID}", "#FFFFFF");
            DebugConsole.Instance.HandleLog($"ConnectionID:  {GamePlayerInstance.ConnectionID}", "#FFFFFF");
            DebugConsole.Instance.HandleLog($"PlayerIDNumber: {GamePlayerInstance.PlayerIDNumber}", "#FFFFFF");

            // Mirror binds the object to this connection as its player before it is recorded in
            // GamePlayers.
            NetworkServer.AddPlayerForConnection(conn, GamePlayerInstance.gameObject);
            GamePlayers.Add(GamePlayerInstance);
        }
        
    }

    public void StartGame(string SceneName)
    {
        // Mirror loads the scene on the server and tells connected clients to load it too.
        ServerChangeScene(SceneName);
    }
}
