// Stand-in for Steamworks.NET's lobby service, kept in memory: each JoinLobby is one more user entering the
// lobby with a Steam ID of its own. Left out: the Steam client, callbacks, lobby creation, lists and data.
using System.Collections.Generic;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;
        public static explicit operator ulong(CSteamID id) => id.m_SteamID;
        public static explicit operator CSteamID(ulong id) => new CSteamID { m_SteamID = id };
    }

    public static class SteamMatchmaking
    {
        static ulong users = 76561197960265728;
        static Dictionary<ulong, List<CSteamID>> lobbies = new();

        public static void JoinLobby(CSteamID steamIDLobby)
        {
            lobbies.TryAdd(steamIDLobby.m_SteamID, new List<CSteamID>());
            lobbies[steamIDLobby.m_SteamID].Add((CSteamID)(++users));
        }

        public static int GetNumLobbyMembers(CSteamID steamIDLobby) =>
            lobbies.TryGetValue(steamIDLobby.m_SteamID, out var members) ? members.Count : 0;

        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember) => lobbies[steamIDLobby.m_SteamID][iMember];
    }
}
