using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

// A second player as a bare connection to the server stand-in (one JSON message a line): it joins,
// sends and leaves as a client would, and reads nothing but what it receives.
public sealed class RawClient : IDisposable
{
    private static readonly string[] Colours = { "Blue", "Cyan", "Green", "Purple", "Red", "Yellow" };
    private readonly TcpClient _client = new TcpClient();
    private readonly StreamWriter _writer;
    private readonly List<JsonObject> _got = new List<JsonObject>();
    public readonly string User;
    public int Actor;

    public RawClient()
    {
        _client.Connect("127.0.0.1", Game.Port);
        _client.NoDelay = true;
        var stream = _client.GetStream();
        _writer = new StreamWriter(stream) { AutoFlush = true };
        var reader = new StreamReader(stream);
        new Thread(() =>
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lock (_got)
                    {
                        _got.Add(JsonNode.Parse(line).AsObject());
                    }
                }
            }
            catch (Exception)
            {
                // Closed by Dispose.
            }
        }) { IsBackground = true }.Start();
        Send(new JsonObject { ["op"] = "hello" });
        User = (string)Wait("welcome")["user"];
    }

    // The runner's view: the prefab's second PhotonView, as the client numbers them.
    public int RunnerView => Actor * 1000 + 2;

    public void Send(JsonObject msg)
    {
        _writer.WriteLine(msg.ToJsonString());
    }

    // The last message of that kind (and condition) received so far, or null.
    public JsonObject Find(string op, Func<JsonObject, bool> where = null)
    {
        lock (_got)
        {
            return _got.LastOrDefault(m => (string)m["op"] == op && (where == null || where(m)));
        }
    }

    // Waits (without stepping the game) for an answer of the server alone.
    public JsonObject Wait(string op, Func<JsonObject, bool> where = null)
    {
        for (var i = 0; i < 300; i++)
        {
            var msg = Find(op, where);
            if (msg != null)
            {
                return msg;
            }

            Thread.Sleep(10);
        }

        throw new TimeoutException("no " + op);
    }

    // Creates a room as the creator does (colour slots seeded "free") with the lobby as its scene.
    public void Create(string name, bool visible)
    {
        Send(new JsonObject
        {
            ["op"] = "create", ["name"] = name, ["max"] = 5, ["visible"] = visible, ["publish"] = true
        });
        Joined();
        var seed = new JsonObject();
        foreach (var colour in Colours)
        {
            seed["COL_" + colour] = Str("free");
        }

        Send(new JsonObject { ["op"] = "props", ["set"] = seed });
        Send(new JsonObject { ["op"] = "level", ["name"] = "LobbyShip" });
        Wait("props");
    }

    // Joins a room by name, or a random one with name null; false when refused.
    public bool Join(string name)
    {
        Send(name == null ? new JsonObject { ["op"] = "random", ["max"] = 5 } : new JsonObject { ["op"] = "join", ["name"] = name });
        for (var i = 0; i < 300 && Find("fail") == null; i++)
        {
            if (Find("joined") != null)
            {
                Joined();
                return true;
            }

            Thread.Sleep(10);
        }

        return false;
    }

    private void Joined()
    {
        Actor = (int)Wait("joined")["actor"];
    }

    // Makes this player's networked player on the others, as a kept instantiation event.
    public void Spawn()
    {
        Send(new JsonObject
        {
            ["op"] = "ev", ["to"] = "others", ["keep"] = "inst" + (Actor * 1000 + 1), ["k"] = "inst", ["p"] = "NetworkPlayer",
            ["ids"] = new JsonArray(Actor * 1000 + 1, RunnerView), ["pos"] = new JsonArray("v", 0, 0, 0),
            ["rot"] = new JsonArray("q", 0, 0, 0, 1)
        });
    }

    // Claims a colour slot as a client does: the write expects the slot to be still free.
    public void Claim(string colour)
    {
        Send(new JsonObject
        {
            ["op"] = "props", ["set"] = new JsonObject { ["COL_" + colour] = Str(User) },
            ["expected"] = new JsonObject { ["COL_" + colour] = Str("free") }
        });
    }

    // Streams this player's runner pose, as its transform view does.
    public void MoveRunner(float x, float y, float z)
    {
        var pose = new JsonArray("a", new JsonArray("v", x, y, z), new JsonArray("q", 0, 0, 0, 1));
        Send(new JsonObject { ["op"] = "ev", ["to"] = "others", ["k"] = "ser", ["s"] = new JsonArray(new JsonArray(RunnerView, pose)) });
        // The game steps far faster than real time: give the server a moment to pass the pose on.
        Thread.Sleep(20);
    }

    public static JsonArray Str(string value)
    {
        return new JsonArray("s", value);
    }

    public void Dispose()
    {
        try
        {
            Send(new JsonObject { ["op"] = "leave" });
        }
        catch (Exception)
        {
            // Already closed.
        }

        _client.Close();
    }
}
