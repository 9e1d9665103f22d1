using Mirror;
using Steamworks;
using UnityEngine;

public class SteamLobby : MonoBehaviour
{
    public static SteamLobby Instance;

    public ulong CurrentLobbyID;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Enters the lobby and connects to its game: the lobby's first member hosts it, every later member
    /// joins as a client.
    /// </summary>
    public void JoinLobby(CSteamID lobbyID)
    {
        SteamMatchmaking.JoinLobby(lobbyID);
        CurrentLobbyID = lobbyID.m_SteamID;

        if (SteamMatchmaking.GetNumLobbyMembers(lobbyID) == 1)
        {
            NetworkManager.singleton.StartHost();
        }
        else
        {
            NetworkManager.singleton.StartClient();
        }
    }
}
