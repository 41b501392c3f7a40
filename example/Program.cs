// The start: plays the host's part, the game with BepInEx, and no more. It loads the plug-ins under
// <game folder>/BepInEx/plugins with the game set to <language>, puts each text on a label and asks
// the game's Localization for it, runs a little over a second of frames, then prints both.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using TMPro;
using UnityEngine;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: Example <game folder> <language> [text ...]");
    return 2;
}

Paths.GameRootPath = Path.GetFullPath(args[0]);
ConsoleManager.ConsoleStream = Console.Out;
Logger.Listeners.Add(new ConsoleLogListener());
Logger.Listeners.Add(new DiskLogListener());
Localization.instance = new Localization(args[1]);
Chainloader.Start();

var texts = args.Skip(2).ToList();
var labels = texts.Select(text => { var label = new GameObject().AddComponent<TMP_Text>(); label.text = text; return label; }).ToList();
var lookups = texts.Select(Localization.instance.Localize).ToList();
for (int frame = 0; frame < 66; frame++) Frames.Run(1f / 60);

Console.WriteLine();
for (int i = 0; i < texts.Count; i++) Console.WriteLine($"label:  {labels[i].text}\nlookup: {lookups[i]}");
return 0;
