/*
 * Drives the lobby, connection, scene-change, movement, jump-combo, shooting, health and
 * debug-console behaviour through a Host that takes text commands such as "lobby", "join", "start"
 * and "frames", the last followed by the input names to hold. Each test builds its world with Run,
 * which asserts that every command succeeded. Helpers reach players by their index in the
 * manager's GamePlayers list. Assertions check positions, component fields (private ones through
 * reflection), the in-game console text and captured standard output. The constructor must reset
 * static state before it builds the Host.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Mirror;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The stand-ins keep static state: each test starts from a fresh world, and the tests of this one class run
// one at a time.
public class JobTests
{
    /// <summary>
    /// Collects everything written to Console, so tests can search output.ToString() for spawn
    /// warnings and the death message.
    /// </summary>
    readonly StringWriter output = new();
    readonly Host host;

    public JobTests()
    {
        // Covers every type in the assemblies that define GameObject and DebugConsole, except
        // types whose names contain '<'.
        var types = new[] { typeof(GameObject), typeof(DebugConsole) }.SelectMany(t => t.Assembly.GetTypes()).Where(t => !t.Name.Contains('<'));
        // Resets each non-constant static field, public or private: a type from
        // System.Collections.Generic gets a new instance from its parameterless constructor, and
        // anything else is set to null.
        foreach (var field in types.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)).Where(f => !f.IsLiteral))
            field.SetValue(null, field.FieldType.Namespace == "System.Collections.Generic" ? Activator.CreateInstance(field.FieldType) : null);
        // Redirected before the Host is built, so output written while it is constructed is
        // captured as well.
        Console.SetOut(output);
        host = new Host();
    }

    void Run(params string[] lines)
    {
        // The command text is the assertion message, so a command for which Do returns false names
        // itself in the failure.
        foreach (var line in lines) Assert.True(host.Do(line), line);
    }

    /// <summary>
    /// Two joins give lobby 1001 two members. The first joiner hosts and is player 0, and the
    /// second is player 1.
    /// </summary>
    void Lobby() => Run("lobby 1001 Alpha", "join 1001", "join 1001");

    void Game()
    {
        Lobby();
        // Thirty frames after loading "Game" let spawning finish. The tests below then find player
        // 0 at (0, 0, -10).
        Run("start Game", "frames 30");
    }

    T Of<T>(int player) => host.manager.GamePlayers[player].GetComponent<T>();
    Transform At(int player) => host.manager.GamePlayers[player].transform;
    /// <summary>
    /// healthText is a non-public field, so reflection fetches the TMP_Text and reads its shown
    /// string.
    /// </summary>
    string HealthText(int player) => ((TMP_Text)typeof(Health).GetField("healthText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Of<Health>(player))).text;
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"{expected} != {actual}");

    [Fact]
    public void LobbyRowShowsItsNameAndHidesWithoutOne()
    {
        // "lobby 1002" has no name, and its row must end up inactive.
        Run("lobby 1001 Alpha", "lobby 1002");
        Assert.Equal("Alpha", host.rows["1001"].lobbyNameText.text);
        Assert.True(host.rows["1001"].gameObject.activeSelf);
        Assert.False(host.rows["1002"].gameObject.activeSelf);
    }

    [Fact]
    public void JoinEntersTheLobbyAndTheFirstMemberHosts()
    {
        Run("lobby 1001 Alpha", "join 1001");
        Assert.Equal(1001UL, SteamLobby.Instance.CurrentLobbyID);
        Assert.True(NetworkServer.active);
        Assert.True(Of<NetworkIdentity>(0).isLocalPlayer);
    }

    [Fact]
    public void PlayersTakeTheirIdsFromTheMemberIndex()
    {
        Lobby();
        for (int i = 0; i < 2; i++)
        {
            var player = Of<PlayerObjectController>(i);
            Assert.Equal((i, i), (player.ConnectionID, player.PlayerIDNumber));
            Assert.Equal(SteamMatchmaking.GetLobbyMemberByIndex((CSteamID)1001UL, i).m_SteamID, player.PlayerSteamID);
            Assert.Contains($"PlayerSteamID:   {player.PlayerSteamID}", host.console.logText.text);
        }
    }

    [Fact]
    public void ConnectionsAreRefusedWithoutALobbyBeyondTheMembersAndOutsideTheLobby()
    {
        // Without a lobby the host start is refused. Later a third client is refused once both
        // members have players, and after the game starts another join still leaves two
        // controllers.
        host.manager.StartHost();
        Assert.Contains("lobbyID отсутствует", host.console.logText.text);
        Lobby();
        host.manager.StartClient();
        Assert.Contains("превышает количество участников", host.console.logText.text);
        Assert.Equal(2, host.manager.GamePlayers.Count);
        Run("start Game");
        SteamMatchmaking.JoinLobby((CSteamID)1001UL);
        host.manager.StartClient();
        Assert.Equal(2, Object.FindObjectsOfType<PlayerObjectController>().Length);
    }

    [Fact]
    public void StartGameMovesEveryoneToTheSceneWithThePlayersKept()
    {
        Lobby();
        var players = Object.FindObjectsOfType<PlayerObjectController>();
        Run("start Game");
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        // The same instances survive the scene load, while every lobby row is gone.
        Assert.Equal(players, Object.FindObjectsOfType<PlayerObjectController>());
        Assert.Empty(Object.FindObjectsOfType<LobbyDataEntry>());
    }

    [Fact]
    public void PlayersAreTeleportedToTheSpawnPointAfterServerStartAndOnT()
    {
        Game();
        Near(new Vector3(0, 0, -10), At(0).position);
        // Walking forward for 30 frames and then pressing T for one frame must return player 0 to
        // the spawn point.
        Run("frames 30 Vertical=1", "frames 1 T");
        Near(new Vector3(0, 0, -10), At(0).position);
    }

    [Fact]
    public void SpawnManagerWarnsOfPlayersBeyondThePointsAndOfNoPoints()
    {
        Game();
        // One spawn point serves two players, so player 1 stays at the origin. An empty array
        // gives the second warning on the next T.
        Assert.Contains("игроков (2) больше, чем точек спавна (1)", output.ToString());
        Near(new Vector3(0, 0, 0), At(1).position);
        host.spawnManager.spawnPoints = new Transform[0];
        Run("frames 1 T");
        Assert.Contains("нет точек спавна", output.ToString());
    }

    /// <summary>
    /// Order: camera, model, gun, UI.
    /// </summary>
    static bool[] Shown(MultiplayerPlayerController c) => new[] { c.playerCamera, c.playerModel, c.playerGun, c.UI }.Select(o => o.activeSelf).ToArray();

    [Fact]
    public void LocalPlayerGetsTheCameraAndSeesTheOthersModelAndGun()
    {
        Lobby();
        Run("frames 1");
        // In the lobby the local player shows only its camera, and the other player shows model
        // and gun. After the start the local player also gets gun and UI, and the cursor locks.
        Assert.Equal(new[] { true, false, false, false }, Shown(Of<MultiplayerPlayerController>(0)));
        Assert.Equal(new[] { false, true, true, false }, Shown(Of<MultiplayerPlayerController>(1)));
        Run("start Game", "frames 1");
        Assert.Equal(new[] { true, false, true, true }, Shown(Of<MultiplayerPlayerController>(0)));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void AxesMoveAtTheMoveSpeedAndTheMouseTurnsBodyAndCamera()
    {
        Game();
        var body = At(0);
        Run("frames 30 Vertical=1");
        // From z = -10, 30 frames reach z = -4, which is 0.2 per frame. That matches the base
        // speed of 12 seen in the combo tests at 60 frames a second.
        Near(new Vector3(0, 0, -4), body.position);
        Run("frames 30 Horizontal=1 Vertical=1");
        // Diagonal input covers the same 6 units, checked to 2 decimals, so holding both axes adds
        // no speed.
        Assert.Equal(6, Vector3.Distance(new Vector3(0, 0, -4), body.position), 2);
        Run("frames 1 Mouse_X=9");
        // Mouse_X = 9 for one frame turns the body 90 degrees, from +z to +x.
        Near(Vector3.right, body.forward);
        Run("frames 1 Mouse_Y=-20");
        Near(new Vector3(0, -1, 0), Of<MultiplayerPlayerController>(0).cameraHolder.forward);
        body.position = new Vector3(0, 5, 0);
        Run("frames 60");
        // Dropped from y = 5, after 60 frames the body rests exactly at 0 and counts as grounded.
        Assert.Equal(0, body.position.y);
        Assert.True(Of<CharacterController>(0).isGrounded);
    }

    [Fact]
    public void JumpsFromTheGroundWithinTheWindowBuildTheCombo()
    {
        Game();
        var c = Of<MultiplayerPlayerController>(0);
        Run("frames 1 Jump", "frames 10", "frames 1 Jump");
        Assert.True(At(0).position.y > 0);
        // Speed is 12 plus 2 per combo step: combo 1 gives 14, and the jump 43 frames later gives
        // 16 with combo 2.
        Assert.Equal((14f, 1), (c.currentMoveSpeed, c.hopCombo));
        Run("frames 43", "frames 1 Jump");
        Assert.Equal((16f, 2), (c.currentMoveSpeed, c.hopCombo));
    }

    [Fact]
    public void ComboSpeedIsCappedAndResetsAfterTheWindow()
    {
        Game();
        var c = Of<MultiplayerPlayerController>(0);
        Run("frames 1 Jump", "frames 54");
        c.hopCombo = 9;
        Run("frames 1 Jump");
        // Combo 10 would give 12 + 20 = 32, but speed stops at 28. Seventy frames without a jump
        // then reset both values to 12 and 0.
        Assert.Equal((28f, 10), (c.currentMoveSpeed, c.hopCombo));
        Run("frames 70");
        Assert.Equal((12f, 0), (c.currentMoveSpeed, c.hopCombo));
    }

    [Fact]
    public void AShotHitsThePlayerAheadAndItsTrailRunsToTheHitPoint()
    {
        Game();
        Run("frames 1 Fire1");
        // One hit takes 10 of the 100 health.
        Assert.Equal("90", HealthText(1));
        Run("frames 8");
        var trail = Assert.Single(Object.FindObjectsOfType<TrailRenderer>());
        // MathF.PI / 90 is 2 degrees. The ray leaves at height 0.5, pitched 2 degrees down, and
        // hits 9.5 units ahead. After 13 more frames the trail object is destroyed.
        Near(new Vector3(0, 0.5f - 9.5f * MathF.Tan(MathF.PI / 90), -0.5f), trail.transform.position);
        Run("frames 13");
        Assert.Empty(Object.FindObjectsOfType<TrailRenderer>());
    }

    [Fact]
    public void ShotsKeepTheFireRateAndAMissRunsToTheEndOfTheRange()
    {
        Game();
        Run("frames 60 Fire1");
        // Holding Fire1 for 60 frames lands only two hits (100 to 80), so the fire rate limits
        // shots.
        Assert.Equal("80", HealthText(1));
        Run("frames 30", "frames 1 Mouse_X=9", "frames 1 Fire1", "frames 65");
        var trail = Assert.Single(Object.FindObjectsOfType<TrailRenderer>());
        // Turned 90 degrees, the shot misses, and its trail ends 100 units along the same 2-degree
        // downward direction, starting from z = -10.
        Near(new Vector3(100 * MathF.Cos(MathF.PI / 90), 0.5f - 100 * MathF.Sin(MathF.PI / 90), -10), trail.transform.position);
        Assert.Equal("80", HealthText(1));
    }

    [Fact]
    public void OnlyTheLocalPlayersTextFollowsItsHealth()
    {
        Lobby();
        Run("frames 1");
        Of<Health>(0).currentHealth = 42.4f;
        Of<Health>(1).currentHealth = 42.4f;
        Run("frames 1");
        // 42.4 is shown as "42" on the local player, and the other player's text stays at "100".
        Assert.Equal(("42", "100"), (HealthText(0), HealthText(1)));
    }

    [Fact]
    public void HealthChangesOnlyOnTheServerAndStopsAtZeroWithADeath()
    {
        Lobby();
        Run("frames 1");
        var health = Of<Health>(1);
        // With the server inactive, damage is ignored. Then 95 leaves 5 without a death, and 10
        // more clamps health to 0 and logs the death.
        NetworkServer.active = false;
        health.TakeDamage(10);
        Assert.Equal(100, health.currentHealth);
        NetworkServer.active = true;
        health.TakeDamage(95);
        Assert.DoesNotContain("Player died!", output.ToString());
        health.TakeDamage(10);
        Assert.Equal(0, health.currentHealth);
        Assert.Contains("Player died!", output.ToString());
    }

    [Fact]
    public void TheOwnersWeaponRotationReachesTheOtherCopiesAndSetActiveHidesTheModel()
    {
        Game();
        Run("frames 1 Mouse_X=9");
        var sync = typeof(NetworkedWeapon).GetField("syncWeaponRotation", BindingFlags.Instance | BindingFlags.NonPublic);
        // The owner's synced field follows its 90-degree turn. A value written into player 1's
        // field shows on that copy's gun one frame later.
        Near(Vector3.right, (Quaternion)sync.GetValue(Of<NetworkedWeapon>(0)) * Vector3.forward);
        sync.SetValue(Of<NetworkedWeapon>(1), Quaternion.Euler(0, 45, 0));
        Run("frames 1");
        var gun = Of<MultiplayerPlayerController>(1).playerGun;
        Near(Quaternion.Euler(0, 45, 0) * Vector3.forward, gun.transform.forward);
        var ownGun = Of<MultiplayerPlayerController>(0).playerGun;
        Of<NetworkedWeapon>(0).SetActive(false);
        Assert.False(ownGun.activeSelf);
        Of<NetworkedWeapon>(0).SetActive(true);
        Assert.True(ownGun.activeSelf);
    }

    [Fact]
    public void F2ShowsTheConsolesColoredLinesAndClearEmptiesIt()
    {
        Lobby();
        // F2 toggles the console window. Every line is wrapped in a color tag, which is white when
        // no color is given.
        Run("frames 1 F2");
        Assert.True(host.console.consoleWindow.activeSelf);
        Assert.Contains("<color=#FFFFFF>PlayerIDNumber: 1</color>", host.console.logText.text);
        Run("frames 1 F2");
        Assert.False(host.console.consoleWindow.activeSelf);
        Run("clear");
        Assert.Equal("", host.console.logText.text);
        host.console.HandleLog("next");
        Assert.Equal("<color=#FFFFFF>next</color>\n", host.console.logText.text);
    }

    [Fact]
    public void TheConsoleKeepsOnlyTheLastMaxLogsLines()
    {
        // With maxLogs 2, three lines leave only the last two, in order.
        host.console.maxLogs = 2;
        foreach (var line in new[] { "a", "b", "c" }) host.console.HandleLog(line, "#FF0000");
        Assert.Equal("<color=#FF0000>b</color>\n<color=#FF0000>c</color>\n", host.console.logText.text);
    }
}
