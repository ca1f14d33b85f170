// Example host: loads the mod through its Info.json as Unity Mod Manager does, then runs the
// window, the toggle and the game's save from commands read one a line.
using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using UnityModManagerNet;
using XiaWorld;

// Read before the working folder changes: the host's own folder holds Info.json and the mod's
// assembly, and the mod entry's Path points there.
if (args.Length == 0)
{
    Console.WriteLine("usage: GAME_FOLDER [SAVE]");
    return;
}
var modFolder = AppContext.BaseDirectory;
// The game folder becomes current because the game stub locates its files against the current
// folder.
Directory.SetCurrentDirectory(args[0]);
if (args.Length > 1) GameWatch.Instance.LoadFile = args[1];
var info = JsonDocument.Parse(File.ReadAllText(Path.Combine(modFolder, "Info.json"))).RootElement;
var entry = new UnityModManager.ModEntry { Info = new UnityModManager.ModInfo { Id = info.GetProperty("Id").GetString() }, Path = modFolder };
var entryMethod = info.GetProperty("EntryMethod").GetString();
// The entry method name splits at its last dot, so A.B.Load gives the type A.B and the public
// static method Load, which is invoked with the entry as its only argument.
var dot = entryMethod.LastIndexOf('.');
Assembly.LoadFrom(Path.Combine(modFolder, info.GetProperty("AssemblyName").GetString()))
    .GetType(entryMethod.Substring(0, dot)).GetMethod(entryMethod.Substring(dot + 1)).Invoke(null, new object[] { entry });
entry.OnToggle(entry, true);

string line;
while ((line = Console.ReadLine()) != null)
{
    // Splitting into at most two parts keeps spaces inside the argument, so "click Back up now"
    // clicks the control whose text is "Back up now".
    var command = line.Trim().Split(' ', 2);
    var arg = command.Length > 1 ? command[1] : null;
    switch (command[0])
    {
        case "gui": case "click": case "slide":
            GUILayout.Drawn.Clear();
            GUILayout.Clicked = command[0] == "click" ? arg : null;
            GUILayout.Slider = command[0] == "slide" ? float.Parse(arg) : null;
            entry.OnGUI(entry);
            Console.WriteLine(string.Join(" | ", GUILayout.Drawn));
            break;
        case "save": new MainManager().Save(); break;
        case "on": case "off": entry.OnToggle(entry, command[0] == "on"); break;
        case "close": entry.OnSaveGUI(entry); break;
        default: Console.WriteLine("commands: gui, click TEXT, slide N, save, on, off, close"); break;
    }
}
