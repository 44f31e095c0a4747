// The game's part: sets the screen size and data folders, adds SelvovikManager, then runs the commands
// read on standard input under the Unity stand-in's player loop, printing each hide callback.
using System;
using System.IO;
using SelvoVik;
using UnityEngine;

/// <summary>
/// Drives a SelvovikManager component from a command console that reads one command per line on
/// standard input. Two optional arguments set the screen width and height, and the data folders are
/// created under the working directory. One frame is then played so the component's Start runs
/// before any input is read. Each command calls the matching manager method or queues a tap, and
/// then one more frame is played so its effect is drawn. The wait command plays frames for a span
/// of time instead. Each show command gets a callback that prints its command name when it fires.
/// </summary>
class Program
{
    static void Main(string[] args)
    {
        if (args.Length == 2)
        {
            Screen.width = int.Parse(args[0]);
            Screen.height = int.Parse(args[1]);
        }
        Application.persistentDataPath = Directory.CreateDirectory("selvovik-data/persistent").FullName;
        Application.temporaryCachePath = Directory.CreateDirectory("selvovik-data/cache").FullName;
        var manager = new GameObject("SelvoVik").AddComponent<SelvovikManager>();
        // Run does its loop body before it checks the time, so Run(0) still plays exactly one
        // frame.
        Host.Run(0);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (word.Length == 0) continue;
            switch (word[0])
            {
                case "start": manager.StartSession(word.Length > 1 ? word[1] : "", word.Length > 2 ? word[2] : ""); break;
                case "fullpage": manager.ShowFullpage(Hidden("fullpage")); break;
                case "medium": manager.ShowMedium(Hidden("medium")); break;
                case "hide-medium": manager.HideMedium(); break;
                case "normal": manager.ShowNormal(Hidden("normal")); break;
                case "hide-normal": manager.HideNormal(); break;
                case "icon":
                    if (word.Length < 4) manager.ShowIcon();
                    else manager.ShowIcon(Enum.Parse<IconPosition>(word[1], true), float.Parse(word[2]), float.Parse(word[3]));
                    break;
                case "hide-icon": manager.HideIcon(); break;
                case "recommend": manager.ShowRecommend(Hidden("recommend")); break;
                case "cache-recommend": manager.CacheRecommend(); break;
                case "tap": Host.Tap(float.Parse(word[1]), float.Parse(word[2])); break;
                // Here continue skips the trailing Run(0), because Run has already played frames
                // until the seconds passed.
                case "wait": Host.Run(float.Parse(word[1])); continue;
                default:
                    Console.WriteLine("commands: start <iPhoneSignature> <androidSignature>, fullpage, medium, hide-medium, normal, hide-normal, icon [<position> <x> <y>], hide-icon, recommend, cache-recommend, tap <x> <y>, wait <seconds>");
                    continue;
            }
            Host.Run(0);
        }
    }

    static VoidTypeCallback Hidden(string ad)
    {
        return () => Console.WriteLine("hide callback: " + ad);
    }
}
