using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace RuneheimCore
{
    /// <summary>
    /// Keeps the Runeheim mods' info lines off the console once the banner is written, because the
    /// loading summary gives each mod a row. Warnings and errors always show; the disk log keeps
    /// everything.
    /// </summary>
    internal static class RhLogFilter
    {
        /// <summary>While set, nothing is held back. RhLog sets it around its own banner and summary.</summary>
        internal static bool Bypass;

        /// <summary>BepInEx's disk listeners. They stay in Logger.Listeners and are never filtered.</summary>
        internal static readonly List<ILogListener> DiskTargets = new List<ILogListener>();

        private static ConfigEntry<bool> quiet;
        private static bool rows;

        internal static void Install(ConfigFile config)
        {
            quiet = config.Bind("Logging", "QuietConsole", true,
                "Hold the Runeheim mods' info lines back from the console: the loading summary gives each mod a row. Warnings and errors always show, and the disk log keeps everything.");
            DiskTargets.AddRange(Logger.Listeners.OfType<DiskLogListener>());
            // Every other listener, the console's among them, hears only through the filter.
            var behind = Logger.Listeners.Except(DiskTargets).ToList();
            foreach (var l in behind) Logger.Listeners.Remove(l);
            Logger.Listeners.Add(new Filter(behind));
        }

        /// <summary>Called once the banner is written: from then on the rows stand for the mods.</summary>
        internal static void Rows() => rows = true;

        private static bool HeldBack(LogEventArgs e)
        {
            if (Bypass || !rows || !quiet.Value || e.Source == null) return false;
            if ((e.Level & (LogLevel.Warning | LogLevel.Error | LogLevel.Fatal)) != 0) return false;
            // A Runeheim mod is matched by Name, ignoring case, as RhLog.Errors matches it.
            return Chainloader.PluginInfos.Values.Any(p => p.Metadata.GUID.StartsWith("welnelix.", StringComparison.OrdinalIgnoreCase)
                && string.Equals(p.Metadata.Name, e.Source.SourceName, StringComparison.OrdinalIgnoreCase));
        }

        private class Filter : ILogListener
        {
            private readonly List<ILogListener> behind;
            public Filter(List<ILogListener> behind) { this.behind = behind; }

            public void LogEvent(object sender, LogEventArgs e)
            {
                if (HeldBack(e)) return;
                foreach (var l in behind) l.LogEvent(sender, e);
            }

            public void Dispose() { foreach (var l in behind) l.Dispose(); }
        }
    }
}
