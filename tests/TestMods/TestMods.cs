// Plug-ins of other mods, loaded by the chainloader beside the core in the tests.
using System;
using System.IO;
using BepInEx;
using RuneheimCore;

/// <summary>
/// Its info and warning lines exercise the console filter, its note lists it in the start-up
/// summary, and its translations folder overrides the core's Shield.
/// </summary>
[BepInPlugin("welnelix.testmod", "Test Mod", "0.3.0")]
public class TestMod : BaseUnityPlugin
{
    private void Awake()
    {
        Logger.LogInfo("test mod info");
        Logger.LogWarning("test mod warning");
        RhLog.Note(Info.Metadata.GUID, "a note");
        RhLoc.AddFolder(Path.Combine(Path.GetDirectoryName(Info.Location), "translations"));
    }
}

/// <summary>
/// Two errors in Awake make it falter with 2 errors while loading.
/// </summary>
[BepInPlugin("welnelix.troubled", "Troubled Mod", "1.0.0")]
public class TroubledMod : BaseUnityPlugin
{
    private void Awake() { Logger.LogError("first"); Logger.LogError("second"); }
}

/// <summary>
/// The constructor throws, so the plug-in never loads and is reported as not loaded.
/// </summary>
[BepInPlugin("welnelix.broken", "Broken Mod", "2.0.0")]
public class BrokenMod : BaseUnityPlugin
{
    public BrokenMod() => throw new InvalidOperationException("broken");
}

/// <summary>
/// Its info line still reaches the console while the filter is on.
/// </summary>
[BepInPlugin("zeta.othermod", "Other Mod", "1.0.0")]
public class OtherMod : BaseUnityPlugin
{
    private void Awake() => Logger.LogInfo("other mod info");
}
