using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Deathrun;
using Deathrun.Data;
using Deathrun.MapGrid;
using Deathrun.Network;
using Photon.Pun;
using UnityEngine;
using static Game;

// Shared setup of the level tests: the editor lobby (alone or with bare clients), the first pad,
// Level1 at build time, the local role as the master hands it out at StartGame.
public static class Level
{
    public static GameManager Gm => GameManager.Instance;
    public static NetworkPlayer Me => Gm.activePlayer;
    public static GameState State => Gm.GameState;
    public static Transform Runner => Me.runnerTransform;
    public static MacGuffinBehaviour MacGuffin => Get<MacGuffinBehaviour>();

    public static void Enter(bool builder, Action lobby = null)
    {
        Lobby();
        lobby?.Invoke();
        Do("press <Keyboard>/w");
        Until(() => State == GameState.AllReady);
        Do("release <Keyboard>/w");
        foreach (var player in Gm.allPlayers)
        {
            player.teleporter.willBeType = builder && player == Me ? PlayerType.Builder : PlayerType.Runner;
        }

        Until(() => Scene == "Level1" && State == GameState.BuildTime);
        Frames(2);
    }

    // A builder whose palette holds at least two of each named trap (the roll is random).
    public static void Builder(params string[] traps)
    {
        do
        {
            Enter(true);
        }
        while (traps.Any(t => (Item(t)?.maxValue ?? 0) < 2));
    }

    public static void Run()
    {
        Until(() => State == GameState.Running);
    }

    // The local runner walks off the course into the water.
    public static void Drown()
    {
        Do("press <Keyboard>/d");
        Until(() => Me.PlayerType == PlayerType.Spectator);
        Do("release <Keyboard>/d");
    }

    // Walks into the MacGuffin ahead and throws it with a long charge.
    public static void HardThrow()
    {
        Do("press <Keyboard>/w");
        Until(() => MacGuffin.isCarried);
        Do("release <Keyboard>/w");
        Do("press <Keyboard>/e");
        Frames(450);
        Do("release <Keyboard>/e");
    }

    // A second runner as a bare client: joins, claims a colour, makes its networked player and
    // puts its runner on the lobby pad at x.
    public static RawClient Other(string colour, int x)
    {
        var other = new RawClient();
        other.Join(PhotonNetwork.CurrentRoom.Name);
        other.Claim(colour);
        other.Spawn();
        other.MoveRunner(x, 0, 4);
        return other;
    }

    // An RPC of a bare client on a view, with int arguments.
    public static void Rpc(RawClient client, int view, string method, params int[] args)
    {
        var a = new JsonArray("a");
        foreach (var arg in args)
        {
            a.Add(new JsonArray("i", arg));
        }

        client.Send(new JsonObject { ["op"] = "ev", ["to"] = "others", ["k"] = "rpc", ["v"] = view, ["m"] = method, ["a"] = a });
    }

    public static List<UIBuildingMenuTrapItem> Items()
    {
        return EngineHost.AllObjects().Select(o => o.GetComponent<UIBuildingMenuTrapItem>()).Where(i => i).ToList();
    }

    public static UIBuildingMenuTrapItem Item(string name)
    {
        return Items().FirstOrDefault(i => i.trapName.text == name);
    }

    public static void Pick(UIBuildingMenuTrapItem item)
    {
        Do("click TrapButton " + Items().IndexOf(item));
    }

    // Points the builder's mouse at grid tile (i across, j along the course).
    public static void Tile(int i, int j)
    {
        Do($"mouse {312 + 144 * j} {828 - 144 * i}");
        Frames(2);
    }

    public static void Press(string control)
    {
        Do("press " + control);
        Frames(1);
        Do("release " + control);
        Frames(2);
    }

    public static void Click()
    {
        Press("<Mouse>/leftButton");
    }

    // Placed traps (layer 8) or the preview (layer 13).
    public static List<TrapInfo> Traps(int layer = 8)
    {
        return EngineHost.AllObjects().Where(o => o.layer == layer).Select(o => o.GetComponent<TrapInfo>()).Where(t => t).ToList();
    }

    public static TrapTile GridTile(int i, int j)
    {
        return Get<TrapGrid>().GetTrapTile(i, j);
    }
}
