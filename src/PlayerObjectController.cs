using Mirror;

public class PlayerObjectController : NetworkBehaviour
{
    [SyncVar] public int ConnectionID;
    [SyncVar] public int PlayerIDNumber;
    [SyncVar] public ulong PlayerSteamID;

    // Players are spawned only in the Lobby scene, so the object must survive the load of the Game scene.
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
