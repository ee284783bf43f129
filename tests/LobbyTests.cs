using System.Linq;
using System.Text.Json.Nodes;
using Deathrun;
using Deathrun.Data;
using Deathrun.Network;
using Photon.Pun;
using UnityEngine;
using Xunit;
using static Game;
using static Level;

public class LobbyTests
{
    private static NetworkManager Net => GameManager.Instance.NetworkManager;

    private static object Prop(string key) => PhotonNetwork.CurrentRoom.CustomProperties[key];

    // Holding W for 0.8 s walks the local runner from its spawn point onto its own pad.
    private static void WalkOntoPad()
    {
        Do("press <Keyboard>/w");
        Frames(40);
        Do("release <Keyboard>/w");
    }

    // A second player joins this client's room by its code and makes its networked player.
    private static RawClient Joiner()
    {
        var raw = new RawClient();
        Assert.True(raw.Join(PhotonNetwork.CurrentRoom.Name));
        raw.Spawn();
        Until(() => GameManager.Instance.allPlayers.Count == 2);
        return raw;
    }

    // The networked player is made once under the network manager at the first spawn point;
    // the creator seeds the colour slots and claims one; a joiner is announced and claims another;
    // when it leaves the master frees its slot and it drops out of the player list.
    [Fact]
    public void PlayersMeetInTheLobby()
    {
        Lobby();
        var me = GameManager.Instance.activePlayer;
        var spawn = GameManager.Instance.spawnPoints.spawnPoints[0];
        Assert.Single(EngineHost.AllObjects(), o => o.GetComponent<NetworkPlayer>() && o.GetComponent<PhotonView>().IsMine);
        Assert.Same(Net.networkPlayer, me);
        Assert.Same(Net.transform, me.transform.parent);
        Assert.True(Vector3.Distance(spawn.position, me.runnerTransform.position) < 0.01f);
        Assert.Same(spawn, me.runnerTransform.GetComponent<PlayerManager>().spawnPoint);
        Until(() => Equals(Prop("COL_Blue"), PhotonNetwork.LocalPlayer.UserId));
        Assert.All(new[] { "Cyan", "Green", "Purple", "Red", "Yellow" }, c => Assert.Equal("free", Prop("COL_" + c)));

        using (var raw = Joiner())
        {
            Assert.True(Printed("Ein Spieler ist dem Spiel beigetreten!"));
            var other = GameManager.Instance.allPlayers.Single(p => p != me);
            Assert.Same(Net.transform, other.transform.parent);
            raw.Claim("Cyan");
            Until(() => other.GetComponentInChildren<PlayerColor>().ActiveColor == PlayerColor.ColorType.Cyan);
        }

        Until(() => Equals(Prop("COL_Cyan"), "free"));
        Assert.Equal(new[] { me }, GameManager.Instance.allPlayers);
        Frames(1);
        Assert.Single(EngineHost.AllObjects(), o => o.GetComponent<NetworkPlayer>());
        Assert.False(PrintedStart("[error]"));
    }

    // Alone the lobby waits for players; with both on their pads (lit, "2/2") the countdown
    // runs, the room closes, the game starts once (one teleport each) with one runner and one
    // builder, Level1 on both clients and build time, also when the code is copied in the wait
    // before it; the room stays closed to a third player.
    [Fact]
    public void ReadyPlayersStartTheGame()
    {
        Lobby(editor: false);
        Assert.Equal("Warte auf Spieler", Text("LobbyStatus"));
        using var raw = Joiner();
        var me = GameManager.Instance.activePlayer;
        WalkOntoPad();
        raw.MoveRunner(-3, 0, 4);
        Until(() => Printed("[text] LobbyStatus: Spiel startet in: 3"));
        Assert.Equal("2/2", Text("ReadyCount"));
        Assert.Equal("LampOn", me.teleporter.statusLamp.sharedMaterial.name);
        Assert.False(PhotonNetwork.CurrentRoom.IsOpen);
        Until(() => Printed("[text] LobbyStatus: Spiel startet in: 1"));
        Until(() => Printed("[text] LobbyStatus: Spiel wird gestartet"));
        Do("click Copy");
        Until(() => Scene == "Level1" && GameManager.Instance.GameState == GameState.BuildTime);
        Assert.Equal(2, Count("[audio] teleport"));
        Assert.Equal("Level1", (string)raw.Wait("level")["name"]);
        var roles = GameManager.Instance.allPlayers.Select(p => p.PlayerType).OrderBy(t => t);
        Assert.Equal(new[] { PlayerType.Runner, PlayerType.Builder }.OrderBy(t => t), roles);
        Until(() => PrintedStart("[text] TimerText: 0:"));
        using var late = new RawClient();
        Assert.False(late.Join(PhotonNetwork.CurrentRoom.Name));
        Assert.False(PrintedStart("[error]"));
    }

    // The ready count: NotReady while one player of two stands on a pad (AllReady with both:
    // ReadyPlayersStartTheGame); stepping off reopens the room and resets the countdown.
    [Fact]
    public void ReadyCountNeedsEveryPlayer()
    {
        Lobby(editor: false);
        using var raw = Joiner();
        WalkOntoPad();
        Until(() => Text("ReadyCount") == "1/2");
        Assert.Equal(GameState.NotReady, GameManager.Instance.GameState);
        Assert.Equal("Bereit", Text("LobbyStatus"));
        Assert.True(PhotonNetwork.CurrentRoom.IsOpen);

        raw.MoveRunner(-3, 0, 4);
        Until(() => Text("LobbyStatus") == "Spiel startet in: 2");

        raw.MoveRunner(-3, 0, 0);
        Until(() => Text("ReadyCount") == "1/2");
        Assert.Equal(GameState.NotReady, GameManager.Instance.GameState);
        Assert.Equal("Bereit", Text("LobbyStatus"));
        Until(() => raw.Find("room", m => (bool)m["open"]) != null);
        raw.MoveRunner(-3, 0, 4);
        Until(() => Text("ReadyCount") == "2/2");
        Frames(1);
        Assert.Equal(2, Count("[text] LobbyStatus: Spiel startet in: 3"));
    }

    // A joiner's runner on its pad turned off by the builder's role from the master (a bare
    // client) makes no exit: the room that the master closed stays closed to a third player.
    [Fact]
    public void RoleOnThePadKeepsTheRoomClosed()
    {
        using var master = new RawClient();
        var code = NetworkManager.RandomString(5);
        master.Create(code, false);
        Start();
        Do("click Private");
        Frames(1);
        Do("type Code " + code);
        Do("click Join");
        Until(() => Scene == "LobbyShip" && GameManager.Instance.activePlayer);
        var me = GameManager.Instance.activePlayer;
        WalkOntoPad();
        Until(() => GameManager.Instance.GameState == GameState.AllReady);
        master.Send(new JsonObject { ["op"] = "room", ["open"] = false });
        Rpc(master, me.GetComponent<PhotonView>().ViewID, "SetRoleNetwork", (int) PlayerType.Builder);
        Until(() => !me.runner.activeSelf);
        Frames(5);
        using var late = new RawClient();
        Assert.False(late.Join(code));
    }

    // The colour slots: a claim refused because another player took the slot first is tried again
    // on the next property change, and the two players end with different colours.
    [Fact]
    public void RefusedColourClaimRetries()
    {
        Start();
        Do("click Private");
        Do("click Create");
        // Joined and slots seeded, the lobby not loaded yet: the other player takes Blue first.
        Until(() => PhotonNetwork.InRoom);
        using var raw = new RawClient();
        Assert.True(raw.Join(PhotonNetwork.CurrentRoom.Name));
        if (raw.Find("joined")["props"]["COL_Blue"] == null)
        {
            raw.Wait("props");
        }

        raw.Claim("Blue");
        raw.Wait("props", m => (string)m["set"]["COL_Blue"]?[1] == raw.User);
        raw.Spawn();
        var me = PhotonNetwork.LocalPlayer.UserId;
        Until(() => Equals(Prop("COL_Cyan"), me));
        Frames(10);
        Assert.Equal(raw.User, Prop("COL_Blue"));
        Assert.Single(PhotonNetwork.CurrentRoom.CustomProperties.Values, v => Equals(v, me));
        Assert.Equal(PlayerColor.ColorType.Cyan, GameManager.Instance.activePlayer.GetComponentInChildren<PlayerColor>().ActiveColor);
    }

    // Leaving goes back to the Menu state with the managers reset, the menu scene once more
    // without duplicate managers, connected again with the menu shown; outside a room leaving only
    // tells so.
    [Fact]
    public void LeavingReturnsToTheMenu()
    {
        Lobby();
        var game = GameManager.Instance;
        var network = Net;
        Press("<Keyboard>/escape");
        Do("click Leave");
        Until(() => Scene == "ShowcaseScene" && Find("QuickPlay"));
        Assert.Equal(2, Count("[text] ConnectionText: VERBUNDEN"));
        Assert.Same(game, GameManager.Instance);
        Assert.Same(network, Net);
        Assert.Equal(GameState.Menu, game.GameState);
        Assert.Empty(game.allPlayers);
        Assert.Null(game.activePlayer);
        Assert.False(Net.networkPlayer);
        Assert.All(new[] { "NetworkManager", "InputManager", "AudioManager", "PauseMenu", "Console", "MainMenu" },
            n => Assert.Single(EngineHost.AllObjects(), o => o.name == n));
        Assert.True(PhotonNetwork.IsConnectedAndReady);

        Net.OnButtonLeaveRoom();
        Assert.True(Printed("Du bist in keinem Spiel!"));
        Assert.False(PrintedStart("[error]"));
    }
}
