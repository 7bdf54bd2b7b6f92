// The example host: starts the scene, runs the player loop, and feeds host events read from
// standard input, one a line, until it ends (see README, "Running the example").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        // Each "platform=" argument sets Application.platform by enum name before the scene loads,
        // and the remaining arguments go to Scene.Load.
        foreach (string arg in args.Where(a => a.StartsWith("platform=")))
        {
            Application.platform = Enum.Parse<RuntimePlatform>(arg.Substring("platform=".Length));
        }
        Scene.Load(args.Where(a => !a.StartsWith("platform=")).ToArray());
        // Settles once so that the scene's start-up work is done before the first event and its
        // snapshot.
        Settle();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped without an echo.
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            // The state before the event is compared after Settle, so only what the event changed
            // is printed.
            Dictionary<string, string> before = Snapshot();
            try
            {
                if (!Handle(line))
                {
                    break;
                }
            }
            catch (Exception e)
            {
                // Reflection calls wrap the game's exception in an outer one, so the inner message
                // is shown when there is one, and the loop then goes on.
                Console.WriteLine("! " + (e.InnerException ?? e).Message);
            }
            Settle();
            foreach (KeyValuePair<string, string> entry in Snapshot())
            {
                string old;
                // Only keys present afterwards are compared, so an object gone from the scene
                // prints nothing, and a new key prints "new" as its old value.
                if (!before.TryGetValue(entry.Key, out old) || old != entry.Value)
                {
                    Console.WriteLine("~ " + entry.Key + ": " + (old ?? "new") + " -> " + entry.Value);
                }
            }
        }
        UnityHost.Quit();
        Console.WriteLine("> quit");
    }

    /// <summary>
    /// Runs half a second of game time, and on while HTTP requests are in flight.
    /// </summary>
    private static void Settle()
    {
        // Runs half a second first, then keeps going while requests are in flight, then a tenth of
        // a second more so that work started by the last responses can advance before the
        // snapshot.
        UnityHost.RunFor(0.5f);
        UnityHost.RunUntil(() => UnityHost.RequestsInFlight == 0, 30f);
        UnityHost.RunFor(0.1f);
    }

    /// <summary>
    /// What a player sees: the objects shown, the labels' texts, the render queues.
    /// </summary>
    private static Dictionary<string, string> Snapshot()
    {
        Dictionary<string, string> state = new Dictionary<string, string>();
        // Resources.FindObjectsOfTypeAll also finds inactive objects; objects that share a name
        // share a key, and the last one found wins.
        foreach (GameObject go in Resources.FindObjectsOfTypeAll<GameObject>())
        {
            state[go.name] = go.activeSelf ? "shown" : "hidden";
        }
        foreach (UILabel label in Resources.FindObjectsOfTypeAll<UILabel>())
        {
            state[label.name + ".text"] = label.text + (label.enabled ? string.Empty : " (disabled)");
        }
        foreach (Renderer renderer in Resources.FindObjectsOfTypeAll<Renderer>())
        {
            state[renderer.name + ".renderQueue"] = renderer.sharedMaterial.renderQueue.ToString();
        }
        return state;
    }

    private static bool Handle(string line)
    {
        // Splits into at most four words, so for send the fourth keeps the rest of the line,
        // spaces and all, as one string argument.
        string[] words = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
        // Holds the line after the event word, which type, click, call and queue use whole.
        string rest = line.Substring(words[0].Length).Trim();
        switch (words[0])
        {
        case "send":
            if (words.Length > 3)
            {
                GameObject.Find(words[1]).SendMessage(words[2], words[3]);
            }
            else
            {
                GameObject.Find(words[1]).SendMessage(words[2]);
            }
            break;
        case "type":
            // The typed text is everything after the object name, so it may contain spaces.
            GameObject.Find(words[1]).GetComponent<UIInput>().value = rest.Substring(words[1].Length).Trim();
            break;
        case "key":
            UnityHost.PressKey(Enum.Parse<KeyCode>(words[1]));
            break;
        case "click":
            UnityHost.ClickButton(rest);
            break;
        case "pause":
            UnityHost.Pause(true);
            break;
        case "resume":
            UnityHost.Pause(false);
            break;
        case "wait":
            UnityHost.RunFor(float.Parse(words[1], CultureInfo.InvariantCulture));
            break;
        case "show":
            // The page type is named by its full name in the game assembly and shown through the
            // generic ShowPage.
            typeof(GameCore.UIHandler).GetMethod("ShowPage").MakeGenericMethod(typeof(GameRoot).Assembly.GetType(words[1]))
                .Invoke(Single<GameCore.UIHandler>.Instance, null);
            break;
        case "call":
            HostCall.Run(rest);
            break;
        case "queue":
            solroria.game.hos.AndroidSDKManager.Enqueue(rest);
            break;
        case "quit":
            // Returning false ends the read loop, so Main quits the host.
            return false;
        default:
            // Main catches this and prints it as an error line.
            throw new Exception("unknown event: " + words[0]);
        }
        return true;
    }
}
