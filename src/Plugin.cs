/*
 * Sets up the core when BepInEx loads it: it stores the logger, adds the syncer, installs the log
 * filter and prints the banner, then registers the translations folder, patches the game's lookup
 * and starts the label sweep.
 */
using System.IO;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace RuneheimCore
{
    /// <summary>
    /// Plugin GUID. WriteSummary lists only plugins whose GUID starts with "welnelix." and puts
    /// this GUID first.
    /// </summary>
    [BepInPlugin(Guid, ModName, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "welnelix.runeheimcore";
        public const string ModName = "Runeheim Core";
        public const string Version = "1.2.1";

        internal static ManualLogSource Log;

        private void Awake()
        {
            // Set first, because RhLog and RhLoc report through Plugin.Log.
            Log = Logger;
            gameObject.AddComponent<RhServer.Syncer>();

            // Installed before Banner, whose Write relies on RhLogFilter's Bypass flag and disk
            // targets.
            RhLogFilter.Install(Config);
            RhLog.Banner(gameObject);
            RhLogFilter.Rows();

            // The folder sits beside the plugin's own file.
            string translations = Path.Combine(Path.GetDirectoryName(Info.Location), "translations");
            RhLoc.AddFolder(translations);
            RhLoc.Patch(new Harmony("welnelix.runeheimcore.loc"));
            gameObject.AddComponent<RhLocSweep>();
        }
    }
}
