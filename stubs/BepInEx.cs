// Stand-in for the BepInEx plug-in loader: plug-in metadata, the plug-in base class, the game's
// paths, the console and the chainloader that loads every plug-in DLL under BepInEx/plugins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = new Version(Version); }
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // The chainloader puts the plug-in's info into PluginInfos before it creates the plug-in.
        protected BaseUnityPlugin()
        {
            Info = Bootstrap.Chainloader.PluginInfos[GetType().GetCustomAttribute<BepInPlugin>().GUID];
            Logger = BepInEx.Logging.Logger.CreateLogSource(Info.Metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, Info.Metadata.GUID + ".cfg"));
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }

    public static class Paths
    {
        /// <summary>The game's folder, set by the host.</summary>
        public static string GameRootPath { get; set; }
        public static string BepInExRootPath => Path.Combine(GameRootPath, "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
        public static string PluginPath => Path.Combine(BepInExRootPath, "plugins");
    }

    /// <summary>The loader's console: active once the host gives it a stream. Colours are ANSI codes.</summary>
    public static class ConsoleManager
    {
        private static readonly int[] Ansi = { 30, 34, 32, 36, 31, 35, 33, 37, 90, 94, 92, 96, 91, 95, 93, 97 };

        public static TextWriter ConsoleStream { get; set; }
        public static bool ConsoleActive => ConsoleStream != null;

        public static void SetConsoleColor(ConsoleColor color) => ConsoleStream?.Write($"\u001b[{Ansi[(int)color]}m");
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource Log = Logger.CreateLogSource("BepInEx");

        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>
        /// Loads every plug-in of the DLLs under BepInEx/plugins, ordered by GUID, onto one manager
        /// object. A plug-in that throws while it is created stays in PluginInfos with no instance.
        /// </summary>
        public static void Start()
        {
            var found = new List<(Type type, BepInPlugin meta, string dll)>();
            foreach (string dll in Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                Type[] types;
                try { types = Assembly.LoadFrom(dll).GetTypes(); }
                catch (Exception e) { Log.LogWarning($"Skipping {dll}: {e.Message}"); continue; }
                found.AddRange(types.Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t))
                    .Select(t => (t, t.GetCustomAttribute<BepInPlugin>(), dll)).Where(f => f.Item2 != null));
            }

            var manager = new GameObject();
            foreach (var (type, meta, dll) in found.OrderBy(f => f.meta.GUID, StringComparer.Ordinal))
            {
                var info = new PluginInfo { Metadata = meta, Location = dll };
                PluginInfos[meta.GUID] = info;
                Log.LogInfo($"Loading [{meta.Name} {meta.Version}]");
                try { info.Instance = (BaseUnityPlugin)manager.AddComponent(type); }
                catch (Exception e) { Log.LogError($"Error loading [{meta.Name}]: {e.GetBaseException().Message}"); }
            }
            Log.LogInfo($"Chainloader startup complete: {found.Count} plugins");
        }
    }
}
