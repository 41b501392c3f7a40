/*
 * Checks what the core writes when the chainloader starts the game that Game built: the coloured
 * banner and mod summary on the console, and their plain form in LogOutput.log. It also checks the
 * console filter for mods' info lines and its setting. In a separate dotnet process with its own
 * folder, it checks the example program's labels and lookups with the filter turned off.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using BepInEx.Bootstrap;
using RuneheimCore;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartWritesTheBannerAndSummaryInColourToTheConsoleAndPlainToDisk()
    {
        string console = Game.Console.ToString(), disk = Game.Disk;
        // The console text carries ANSI escape codes; the disk log carries none.
        Assert.Contains("\u001b[93mR  U  N  E  H  E  I  M", console, StringComparison.Ordinal);
        Assert.Contains("\u001b[91mTroubled Mod", console, StringComparison.Ordinal);
        Assert.DoesNotContain("\u001b", disk, StringComparison.Ordinal);
        // Two mods faltered, so the summary is a warning: the core first, then by name.
        string summary = disk.Substring(disk.IndexOf("[Warning: Runeheim Core]"));
        // Broken Mod's constructor throws, so it did not load; Troubled Mod's two LogError calls
        // in Awake make 2 errors; Test Mod is listed for its note; Other Mod, with none of these,
        // is left out.
        Assert.Matches(@"Runeheim Core +1\.2\.1\n +Broken Mod +2\.0\.0 +faltered: did not load\n +Test Mod +0\.3\.0 +a note\n +Troubled Mod +1\.0\.0 +faltered: 2 errors while loading\n", summary);
        Assert.DoesNotContain("Other Mod", summary);
        Assert.Contains("4 mods  ·  2 faltered  ·  5 plugins", summary);
        Assert.NotNull(Chainloader.PluginInfos[Plugin.Guid].Instance.GetComponent<RhServer.Syncer>());
    }

    [Fact]
    public void FilterHoldsTheModsInfoLinesBackFromTheConsoleOnly()
    {
        string console = Game.Console.ToString(), disk = Game.Disk;
        // Only Test Mod's info line is held back; its warning, Troubled Mod's error and Other
        // Mod's info still reach the console, and the disk log keeps everything.
        Assert.DoesNotContain("test mod info", console);
        Assert.Contains("[Info: Test Mod] test mod info", disk);
        Assert.Contains("[Warning: Test Mod] test mod warning", console);
        Assert.Contains("[Error: Troubled Mod] first", console);
        Assert.Contains("[Info: Other Mod] other mod info", console);
        // Binding the setting wrote its default, True, into the core's settings file.
        Assert.Contains("QuietConsole = True", File.ReadAllText(Path.Combine(Game.Root, "BepInEx", "config", "welnelix.runeheimcore.cfg")));
    }

    [Fact]
    public void ExampleShowsLabelsAndLookupsTranslatedAndTheSettingTurnsTheFilterOff()
    {
        // A fresh folder and process are used because this process already holds the core's
        // started static state; the settings file turns QuietConsole off, so Test Mod's info line
        // reaches standard output.
        string root = Game.Make("[Logging]\nQuietConsole = false\n");
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
        // The example's DLL, the game root, the language and three texts, the last spanning two
        // lines; each text comes back as a label and a lookup.
        foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), root, "Chinese", "Sword", "Skill: Woodcutting", "First line\nSecond line" })
            start.ArgumentList.Add(arg);
        using var run = Process.Start(start);
        string output = run.StandardOutput.ReadToEnd();
        run.WaitForExit();

        Assert.Equal(0, run.ExitCode);
        Assert.Contains("[Info: Test Mod] test mod info", output);
        Assert.Contains("label:  剑\nlookup: 剑\nlabel:  技能：伐木\nlookup: 技能：伐木\nlabel:  第一行\n第二行\nlookup: 第一行\n第二行\n", output);
        Assert.Contains("R  U  N  E  H  E  I  M", File.ReadAllText(Path.Combine(root, "BepInEx", "LogOutput.log")));
    }
}
