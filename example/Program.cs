/*
 * A background thread reads standard input line by line into a queue, and the main thread drains
 * that queue at the start of each frame, running each line through Run before EngineHost.Step
 * advances the engine once. A failing command is printed and the loop goes on. Each frame is paced
 * against a fixed 20 ms schedule measured from the start. The loop ends on a quit command or when
 * EngineHost.QuitRequested is set.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

// The start: builds the assets, loads the menu scene, runs frames in real time and carries out the
// device commands read from standard input.
public static class Program
{
    public static void Main()
    {
        Assets.Setup();
        SceneManager.LoadScene("ShowcaseScene");

        // A concurrent queue is used because the reader thread enqueues while the main thread
        // dequeues.
        var commands = new ConcurrentQueue<string>();
        var reader = new Thread(() =>
        {
            string line;
            // ReadLine gives null at end of input, which ends the reader; the frame loop keeps
            // running.
            while ((line = Console.ReadLine()) != null)
            {
                commands.Enqueue(line);
            }
        });
        // As a background thread, the reader's blocking ReadLine does not keep the process alive
        // once Main returns.
        reader.IsBackground = true;
        reader.Start();

        var clock = Stopwatch.StartNew();
        long frames = 0;
        var quit = false;
        while (!quit && !EngineHost.QuitRequested)
        {
            // The quit check stops draining at once, so commands queued after quit are never run.
            while (!quit && commands.TryDequeue(out var line))
            {
                try
                {
                    quit = Run(line);
                }
                catch (Exception e)
                {
                    // A missing word (IndexOutOfRangeException) or a bad number (FormatException)
                    // lands here, so the program survives it.
                    EngineHost.Print("[error] " + line + ": " + e.Message);
                }
            }

            EngineHost.Step();
            frames++;
            // Frame n is due to end at n × 20 ms. After 3 frames at 50 ms elapsed, wait = 60 − 50
            // = 10 ms. At 70 ms the wait is negative, so there is no sleep and later frames catch
            // up.
            var wait = frames * 20 - clock.ElapsedMilliseconds;
            if (wait > 0)
            {
                Thread.Sleep((int) wait);
            }
        }
    }

    // Carries out one device command; true for quit.
    public static bool Run(string line)
    {
        // With at most three parts, the third word keeps the rest of the line, spaces included:
        // "type Name hello world" gives words[2] = "hello world".
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return false;
        }

        switch (words[0])
        {
            case "quit":
                return true;
            case "press":
                InputHost.Press(words[1]);
                break;
            case "release":
                InputHost.Release(words[1]);
                break;
            case "mouse":
                InputHost.MoveMouse(Number(words[1]), Number(words[2]));
                break;
            case "scroll":
                InputHost.Scroll(Number(words[1]), Number(words[2]));
                break;
            case "click":
            case "hover":
                // The optional third word is a zero-based index among active objects of that name.
                var index = words.Length > 2 ? int.Parse(words[2]) : 0;
                var target = Find(words[1], index);
                // Find returns null when there is no match (after printing), and Unity's bool
                // conversion treats null as false.
                if (target && words[0] == "click")
                {
                    PointerHost.Click(target);
                }
                else if (target)
                {
                    PointerHost.Hover(target);
                }
                break;
            case "type":
                var field = Find(words[1], 0);
                if (field)
                {
                    // Without text, the field is typed with an empty string.
                    PointerHost.TypeInto(field.GetComponent<TMP_InputField>(), words.Length > 2 ? words[2] : "");
                }
                break;
            case "set":
                var control = Find(words[1], 0);
                if (control)
                {
                    PointerHost.Set(control, words[2]);
                }
                break;
            default:
                EngineHost.Print("unknown command: " + words[0]);
                break;
        }

        return false;
    }

    private static GameObject Find(string name, int index)
    {
        // ElementAtOrDefault gives null when fewer than index + 1 objects match; the order is that
        // of AllObjects.
        var found = EngineHost.AllObjects().Where(o => o.name == name && o.activeInHierarchy).ElementAtOrDefault(index);
        if (!found)
        {
            EngineHost.Print("no active object named " + name + (index > 0 ? " [" + index + "]" : ""));
        }

        return found;
    }

    private static float Number(string text)
    {
        // The invariant culture makes "1.5" parse the same under any locale.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }
}
