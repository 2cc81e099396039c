// The host's part: runs the game from the Splash scene on the console. Commands, one a line on standard input:
// look [PATH], click PATH, type PATH TEXT, drag PATH DX DY, wait SECONDS, quit. Option: --seed N.
using System;
using System.Globalization;
using UnityEngine;

var seed = Array.IndexOf(args, "--seed");
if (seed >= 0)
    UnityEngine.Random.InitState(int.Parse(args[seed + 1]));
Player.Scenes.Register();
Engine.Start("Splash");
string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0 || words[0].StartsWith("#"))
        continue;
    Console.WriteLine("> " + line.Trim());
    var command = words[0];
    if (command == "quit")
        break;
    if (command == "look")
        Console.Write(Engine.Look(words.Length > 1 ? line.Trim().Substring(5) : null));
    else if (command == "wait" && words.Length > 1)
        Engine.Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
    else if (command == "click" && words.Length > 1)
        Engine.Click(line.Trim().Substring(6));
    else if (command == "type" && words.Length > 2)
        Engine.Type(words[1], words[2]);
    else if (command == "drag" && words.Length > 2 && words[2].Split(' ') is var d && d.Length == 2)
        Engine.Drag(words[1], float.Parse(d[0], CultureInfo.InvariantCulture), float.Parse(d[1], CultureInfo.InvariantCulture));
    else
        Console.WriteLine("commands: look [PATH] | click PATH | type PATH TEXT | drag PATH DX DY | wait SECONDS | quit");
}
Engine.Quit();
