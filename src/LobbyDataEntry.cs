/*
 * One row in a lobby list: it shows its name, or hides itself when the name is empty. Its button
 * joins the stored lobby through SteamLobby.
 */
using UnityEngine;
using TMPro;
using Steamworks;

public class LobbyDataEntry : MonoBehaviour
{
    public CSteamID lobbyID;
    public string lobbyName;
    public TMP_Text lobbyNameText;

    public void SetlobbyData()
    {
        if (string.IsNullOrEmpty(lobbyName))
        {
            gameObject.SetActive(false);
            return;
        }

        lobbyNameText.text = lobbyName;
        gameObject.SetActive(true);
    }

    public void JoinLobbyButton()
    {
        SteamLobby.Instance.JoinLobby(lobbyID);
    }
}
