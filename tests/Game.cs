/*
 * Builds one temporary game folder for the whole run and starts the core in it. The static
 * constructor points the paths at the folder, routes the console into a string writer, registers
 * the console and disk listeners, sets Chinese as the game's language, starts the chainloader and
 * runs one frame. Tests read Console and Disk to see what was logged and call Run to advance
 * frames. They call Make for extra folders, optionally with a settings file. Since all of this
 * hangs off the static constructor, the first use of any member of Game starts the game.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using UnityEngine;
using Xunit;

// One game for the whole run: a plug-in starts once a process, and the core's state is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The host's part, as the example plays it, with the console written to a string.</summary>
internal static class Game
{
    /// <summary>
    /// Becomes ConsoleManager's stream in the static constructor, so everything the console
    /// listener writes builds up here for the whole run.
    /// </summary>
    public static readonly StringWriter Console = new StringWriter();
    /// <summary>
    /// Static field initializers run before the static constructor's body, so the folder exists
    /// with its DLLs and translations before the paths are pointed at it.
    /// </summary>
    public static readonly string Root = Make();

    /// <summary>
    /// Order matters: the root is set before DiskLogListener is made, since it opens LogOutput.log
    /// under the BepInEx root as it is constructed; listeners and language are in place before
    /// Chainloader.Start, so the plug-ins' start-up lines are caught and the core starts in
    /// Chinese.
    /// </summary>
    static Game()
    {
        Paths.GameRootPath = Root;
        ConsoleManager.ConsoleStream = Console;
        BepInEx.Logging.Logger.Listeners.Add(new ConsoleLogListener());
        BepInEx.Logging.Logger.Listeners.Add(new DiskLogListener());
        Localization.instance = new Localization("Chinese");
        Chainloader.Start();
        Run(0.05f);
    }

    public static string Disk
    {
        get
        {
            // FileShare.ReadWrite is needed because the disk listener keeps the log open for
            // writing all run; its AutoFlush makes every line already readable here.
            using var log = new StreamReader(new FileStream(Path.Combine(Root, "BepInEx", "LogOutput.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return log.ReadToEnd();
        }
    }

    public static void Run(float seconds)
    {
        // Advances in whole 0.05-second frames, rounding up: Run(0.05f) runs one frame, Run(0)
        // none.
        for (float t = 0; t < seconds; t += 0.05f) Frames.Run(0.05f);
    }

    /// <summary>A game folder: the core and the test mods under BepInEx/plugins, each with its translations.</summary>
    public static string Make(string config = null)
    {
        string root = Directory.CreateTempSubdirectory("game").FullName;
        string core = Path.Combine(root, "BepInEx", "plugins", "RuneheimCore"), mods = Path.Combine(root, "BepInEx", "plugins", "TestMods");
        Directory.CreateDirectory(Path.Combine(core, "translations"));
        Directory.CreateDirectory(Path.Combine(mods, "translations"));
        // The plug-in DLLs are copied from the test build's output folder; the Chinese file below
        // holds templates, with "Oak {0} logs" more specific than "{0} logs".
        foreach (string dll in new[] { "RuneheimCore.dll", "0Harmony.dll" }) File.Copy(Path.Combine(AppContext.BaseDirectory, dll), Path.Combine(core, dll));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "TestMods.dll"), Path.Combine(mods, "TestMods.dll"));
        File.WriteAllText(Path.Combine(core, "translations", "Chinese.json"), """
            {
              "Sword": "剑", "Woodcutting": "伐木", "Skill: {0}": "技能：{0}",
              "{0} logs": "{0}根木头", "Oak {0} logs": "{0}根橡木",
              "First line": "第一行", "Second line": "第二行", "Start": "开始游戏吧", "Shield": "盾"
            }
            """);
        File.WriteAllText(Path.Combine(core, "translations", "English.json"), """{"Sword": "Blade"}""");
        // Gives Shield a second translation, so a folder added later can be seen overriding the
        // core's.
        File.WriteAllText(Path.Combine(mods, "translations", "Chinese.json"), """{"Shield": "大盾"}""");
        if (config != null)
        {
            // Written before anything reads it, so a plug-in started on this folder binds its
            // settings from here instead of the defaults.
            Directory.CreateDirectory(Path.Combine(root, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(root, "BepInEx", "config", "welnelix.runeheimcore.cfg"), config);
        }
        return root;
    }
}
