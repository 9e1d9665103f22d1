// Plays Unity's part for the game scripts: builds the Lobby and Game scenes and the prefabs with their
// inspector values, runs the player loop at 1/60 s a frame, turns input lines into clicks, keys and axes,
// and prints what the screen shows. No game logic lives here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Mirror;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class Host
{
    /// <summary>
    /// Assigned once by BuildLobby and never cleared, so the manager == null test in the scene
    /// handler passes only on the first Lobby load.
    /// </summary>
    public CustomNetworkManager manager;
    public DebugConsole console;
    public SpawnManager spawnManager;
    /// <summary>
    /// Lobby rows keyed by the ID exactly as typed, so "7" and "007" make two rows for the same
    /// lobby.
    /// </summary>
    public Dictionary<string, LobbyDataEntry> rows = new();
    /// <summary>
    /// Built once in the constructor. It stays active itself but sits under the inactive Prefabs
    /// holder, so the player loop never runs it. Copies made from it have no parent and come out
    /// live.
    /// </summary>
    readonly GameObject playerPrefab;

    public static void Main()
    {
        var host = new Host();
        // Runs until standard input ends. The screen is printed after every line, readable or not,
        // so each command's result follows it.
        for (string line; (line = Console.ReadLine()) != null;)
        {
            if (!host.Do(line)) Console.WriteLine($"can't read: {line}");
            Console.Write(host.Screen());
        }
    }

    public Host()
    {
        // Prefabs are assets: they sit under an inactive holder that outlives scene loads.
        var assets = new GameObject("Prefabs");
        assets.SetActive(false);
        Object.DontDestroyOnLoad(assets);
        // Kept under the inactive holder so that Screen's search for trails, which only sees
        // objects active in the hierarchy, lists spawned trails and not this prefab.
        var trail = Child(assets, "BulletTrail").AddComponent<TrailRenderer>();
        trail.time = 0.2f;

        playerPrefab = Child(assets, "Player");
        playerPrefab.tag = "Player";
        playerPrefab.AddComponent<NetworkIdentity>();
        var body = playerPrefab.AddComponent<CharacterController>();
        playerPrefab.AddComponent<PlayerObjectController>();
        var controller = playerPrefab.AddComponent<MultiplayerPlayerController>();
        var health = playerPrefab.AddComponent<Health>();
        var shooting = playerPrefab.AddComponent<ShootingScript>();
        var weapon = playerPrefab.AddComponent<NetworkedWeapon>();
        var holder = Child(playerPrefab, "CameraHolder");
        var camera = Child(holder, "Camera").AddComponent<Camera>();
        holder.transform.localPosition = new Vector3(0, 0.5f, 0);
        var ui = Child(playerPrefab, "UI");
        var gun = Child(playerPrefab, "Gun");
        gun.transform.localPosition = new Vector3(0.3f, 0.3f, 0.5f);
        var firePoint = Child(gun, "FirePoint").transform;
        firePoint.localPosition = new Vector3(0, 0, 0.5f);

        // Inspector values of the player prefab. Copies made by Instantiate take these over, and
        // fields that point into the prefab's tree, such as the camera and gun, are redirected to
        // the copy's own parts.
        controller.jumpForce = 2;
        controller.gravity = -20;
        controller.hopTimeWindow = 1;
        controller.currentMoveSpeed = 12;
        controller.playerCamera = camera.gameObject;
        controller.cameraHolder = holder.transform;
        controller.characterController = body;
        controller.UI = ui;
        controller.playerModel = Child(playerPrefab, "Model");
        controller.playerGun = gun;
        controller.networkedWeapon = weapon;
        // healthText is private, so it goes through Set. Screen reads the same label back as the
        // first TMP_Text under UI.
        Set(health, "healthText", Child(ui, "HealthText").AddComponent<TMP_Text>());
        shooting.firePoint = firePoint;
        shooting.bulletTrailPrefab = trail.gameObject;
        shooting.playerCamera = camera;
        Set(weapon, "weaponTransform", gun.transform);
        Set(weapon, "weaponModel", gun);

        // Registered before the first LoadScene so that the Lobby build runs for it. Each load
        // removes every root object not marked to survive, and that takes the lobby rows with it;
        // the Clear keeps rows in step.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            rows.Clear();
            // Game is built afresh on each load, but Lobby only once.
            if (scene.name == "Lobby" && manager == null) BuildLobby();
            if (scene.name == "Game") BuildGame();
        };
        SceneManager.LoadScene("Lobby");
    }

    void BuildLobby()
    {
        var networkManager = new GameObject("NetworkManager");
        manager = networkManager.AddComponent<CustomNetworkManager>();
        // The player prefab's PlayerObjectController goes into the manager's private
        // GamePlayerPrefab field.
        Set(manager, "GamePlayerPrefab", playerPrefab.GetComponent<PlayerObjectController>());
        networkManager.AddComponent<SteamLobby>();

        console = new GameObject("DebugConsole").AddComponent<DebugConsole>();
        var window = Child(console.gameObject, "Window");
        // The console window starts hidden; Screen prints the log only while it is shown.
        window.SetActive(false);
        console.consoleWindow = window;
        console.logText = Child(window, "Text").AddComponent<TMP_Text>();
        console.scrollRect = Child(window, "ScrollView").AddComponent<ScrollRect>();
        console.clearButton = Child(window, "Clear").AddComponent<Button>();
    }

    void BuildGame()
    {
        spawnManager = new GameObject("SpawnManager").AddComponent<SpawnManager>();
        // If the load comes through ServerChangeScene, that call first loads the scene, which runs
        // this build. It then spawns each NetworkIdentity still at netId 0, so this object gets a
        // netId and OnStartServer right after it is made.
        spawnManager.gameObject.AddComponent<NetworkIdentity>();
        var point = new GameObject("SpawnPoint");
        point.transform.position = new Vector3(0, 0, -10);
        // One spawn point, 10 units back from the origin along z.
        spawnManager.spawnPoints = new[] { point.transform };
    }

    public bool Do(string line)
    {
        // Words are split on spaces, so a lobby name is one word and an axis name uses
        // underscores.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            // lobby ID [NAME]: the ID must parse as a ulong, and a missing name gives null through
            // ElementAtOrDefault. A known ID reuses its row, so repeating the command updates the
            // row's data.
            case "lobby" when words.Length is 2 or 3 && ulong.TryParse(words[1], out var id):
                if (!rows.TryGetValue(words[1], out var row))
                {
                    rows[words[1]] = row = new GameObject("LobbyRow").AddComponent<LobbyDataEntry>();
                    row.lobbyNameText = Child(row.gameObject, "Name").AddComponent<TMP_Text>();
                    Child(row.gameObject, "Join").AddComponent<Button>().onClick.AddListener(row.JoinLobbyButton);
                }
                row.lobbyID = (CSteamID)id;
                row.lobbyName = words.ElementAtOrDefault(2);
                row.SetlobbyData();
                return true;
            // Only rows whose object is shown can be joined. The search for the first Button
            // checks the row, then Name, then Join, and only Join has one.
            case "join" when words.Length == 2 && rows.TryGetValue(words[1], out var shown) && shown.gameObject.activeSelf:
                shown.GetComponentInChildren<Button>().onClick.Invoke();
                return true;
            case "start" when words.Length == 2:
                manager.StartGame(words[1]);
                return true;
            case "clear" when words.Length == 1:
                console.clearButton.onClick.Invoke();
                return true;
            // A count of 0 or less runs no frame but still checks the inputs and returns true.
            case "frames" when words.Length >= 2 && int.TryParse(words[1], out var count):
                return Frames(count, words.Skip(2));
        }
        return false;
    }

    // NAME=VALUE holds an axis, a KeyCode name presses a key in the first frame, any other word holds a
    // button that is down in the first frame.
    bool Frames(int count, IEnumerable<string> inputs)
    {
        var axes = new Dictionary<string, float>();
        var keys = new HashSet<KeyCode>();
        var buttons = new HashSet<string>();
        // Enum.TryParse here is case-sensitive and also takes numbers, so "t" is a button name and
        // a bare number becomes a key code.
        foreach (var input in inputs)
        {
            var axis = input.Split('=');
            // Mouse_X=0.5 holds the axis "Mouse X" at 0.5, with a dot as the decimal mark. A word
            // with = that is not NAME=number, such as a=b or a=1=2, makes the whole line
            // unreadable.
            if (axis.Length == 2 && float.TryParse(axis[1], CultureInfo.InvariantCulture, out var value)) axes[axis[0].Replace('_', ' ')] = value;
            else if (axis.Length > 1) return false;
            else if (Enum.TryParse<KeyCode>(input, out var key)) keys.Add(key);
            else buttons.Add(input);
        }
        for (int i = 0; i < count; i++)
        {
            // Axes and held buttons are the same in every frame, while presses exist only in frame
            // 0, so one press gives one GetKeyDown. The last frame's values stay in Input until
            // the next frames command.
            Input.axes = axes;
            Input.buttons = buttons;
            Input.keysDown = i == 0 ? keys : new();
            Input.buttonsDown = i == 0 ? buttons : new();
            // Each frame adds 1/60 s to Time.time, so "frames 60" advances one second.
            PlayerLoop.Tick(1 / 60f);
        }
        return true;
    }

    public string Screen()
    {
        var screen = new StringBuilder($"scene {SceneManager.GetActiveScene().name}, cursor {Cursor.lockState}\n");
        foreach (var (id, row) in rows) screen.AppendLine($"lobby {id}: {(row.gameObject.activeSelf ? row.lobbyNameText.text : "hidden")}");
        foreach (var p in manager.GamePlayers)
        {
            var c = p.GetComponent<MultiplayerPlayerController>();
            // Health is read as the first TMP_Text under the player's UI object, which is the
            // HealthText label built into the prefab.
            screen.AppendLine($"player {p.PlayerIDNumber}{(p.isLocalPlayer ? " (local)" : "")}, connection {p.ConnectionID}, steam {p.PlayerSteamID}: " +
                $"position {p.transform.position}, facing {p.transform.forward}, speed {c.currentMoveSpeed}, combo {c.hopCombo}, " +
                $"health {c.UI.transform.GetComponentInChildren<TMP_Text>().text}, ui {Shown(c.UI)}, gun {Shown(c.playerGun)}");
        }
        // A destroyed trail drops out once its Destroy time has passed, at the end of that frame.
        foreach (var t in Object.FindObjectsOfType<TrailRenderer>()) screen.AppendLine($"bullet trail at {t.transform.position}");
        if (console.consoleWindow.activeSelf) screen.AppendLine("console:\n" + console.logText.text);
        return screen.ToString();
    }

    /// <summary>
    /// Uses the object's own flag, so an object hidden only through a parent still reads as shown.
    /// </summary>
    static string Shown(GameObject o) => o.activeSelf ? "shown" : "hidden";

    /// <summary>
    /// The parent setter keeps the new child's world position at the origin. Under Gun, already at
    /// (0.3, 0.3, 0.5), FirePoint first gets local (-0.3, -0.3, -0.5), which the localPosition set
    /// after it replaces.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    // Unity's inspector sets private [SerializeField] fields.
    static void Set(object component, string field, object value) =>
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
}
