using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the start's scenes in the test process: the server stand-in on a free loopback port, the
// engine stepped as fast as it goes, device commands through the start's own Program.Run.
public static class Game
{
    private static int _port;
    public static readonly List<string> Lines = new List<string>();

    public static int Port
    {
        get
        {
            if (_port == 0)
            {
                _port = new PhotonServer.Server(IPAddress.Loopback, 0).Start();
            }

            return _port;
        }
    }

    // A fresh engine with the menu scene loaded; with a server, connected and the menu shown.
    public static void Start(bool server = true, bool editor = false)
    {
        EngineHost.Reset();
        Environment.SetEnvironmentVariable("PHOTON_HOST", "127.0.0.1");
        Environment.SetEnvironmentVariable("PHOTON_PORT", (server ? Port : FreePort()).ToString());
        Lines.Clear();
        EngineHost.Print = line =>
        {
            lock (Lines)
            {
                Lines.Add(line);
            }
        };
        Assets.Setup();
        EngineHost.InEditor = editor;
        SceneManager.LoadScene("ShowcaseScene");
        if (server)
        {
            Until(() => Printed("[text] ConnectionText: VERBUNDEN"));
            Until(() => Find("QuickPlay"));
        }
    }

    // A private room of this client alone, its lobby loaded.
    public static void Lobby(bool editor = true)
    {
        Start(editor: editor);
        Do("click Private");
        Do("click Create");
        Until(() => Scene == "LobbyShip" && Find("Copy"));
        Frames(5);
    }

    public static string Scene => SceneManager.GetActiveScene().name;

    public static void Do(string command)
    {
        Program.Run(command);
    }

    public static void Frames(int n)
    {
        EngineHost.Step(n);
    }

    // Steps frames until the condition holds; fails the test after the limit (frames of 0.02 s)
    // once 10 s of real time have passed too, so a busy machine's slow network does not fail it.
    public static void Until(Func<bool> condition, int limit = 1500)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        for (var i = 0; i < limit || clock.ElapsedMilliseconds < 10000; i++)
        {
            if (condition())
            {
                return;
            }

            EngineHost.Step();
            if (i % 25 == 24)
            {
                System.Threading.Thread.Sleep(2);
            }
        }

        Assert.Fail("condition not met after " + limit + " frames; last lines:\n" + string.Join("\n", Last(30)));
    }

    public static bool Printed(string line)
    {
        lock (Lines)
        {
            return Lines.Contains(line);
        }
    }

    // How many times the line was printed.
    public static int Count(string line)
    {
        lock (Lines)
        {
            return Lines.Count(l => l == line);
        }
    }

    public static bool PrintedStart(string start)
    {
        lock (Lines)
        {
            return Lines.Any(l => l.StartsWith(start));
        }
    }

    public static IEnumerable<string> Last(int n)
    {
        lock (Lines)
        {
            return Lines.Skip(Math.Max(0, Lines.Count - n)).ToList();
        }
    }

    public static GameObject Find(string name, int index = 0)
    {
        return EngineHost.AllObjects().Where(o => o.name == name && o.activeInHierarchy).ElementAtOrDefault(index);
    }

    public static T Get<T>() where T : Component
    {
        return EngineHost.AllObjects().Select(o => o.GetComponent<T>()).FirstOrDefault(c => c);
    }

    public static string Text(string name)
    {
        return EngineHost.AllObjects().First(o => o.name == name).GetComponent<TMP_Text>().text;
    }

    private static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint) listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
