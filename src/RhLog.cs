/*
 * Prints a coloured banner when the core wakes, and a summary of the welnelix.* plugins once
 * loading is done. Banner starts a clock, adds a global ErrorCounter and attaches a Summary
 * component. That component's Start calls WriteSummary once, which stops the clock, removes the
 * counter and lists each plugin with its version and either its error count or its note. Write
 * reaches BepInEx's console through reflection. It sends plain text to the disk listeners and
 * falls back to the ordinary log when there is no console or no colour support.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RuneheimCore
{
    /// <summary>
    /// The loading banner and summary, trimmed to what matters. Written in colour
    /// through BepInEx's own console stream when there is one.
    /// </summary>
    public static class RhLog
    {
        /// <summary>
        /// Length of the rule in characters; Centre pads against it, and the extra two spaces match
        /// the rule's indent.
        /// </summary>
        private const int Width = 72;

        /// <summary>
        /// Runs from Banner to WriteSummary; the footer shows its elapsed seconds.
        /// </summary>
        private static readonly Stopwatch Clock = new Stopwatch();
        /// <summary>
        /// Keyed by GUID. A later Note for the same GUID replaces the earlier one, and a null or
        /// empty GUID is ignored.
        /// </summary>
        private static readonly Dictionary<string, string> Notes = new Dictionary<string, string>();
        /// <summary>
        /// Static, so only the first Summary writes, even if Banner runs twice.
        /// </summary>
        private static bool summarised;
        private static ErrorCounter counter;

        /// <summary>
        /// Found by name; when it is absent, SetColour is null too and Write falls back to the
        /// ordinary log.
        /// </summary>
        private static readonly Type ConsoleManagerType = typeof(Paths).Assembly.GetType("BepInEx.ConsoleManager");
        private static readonly MethodInfo SetColour = ConsoleManagerType?.GetMethod("SetConsoleColor", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>A note appended to a mod's line in the loading summary.</summary>
        public static void Note(string guid, string note) { if (!string.IsNullOrEmpty(guid)) Notes[guid] = note; }

        /// <summary>
        /// One printed row as coloured segments; Length sums the segment texts for centring.
        /// </summary>
        private class Line : List<(string text, ConsoleColor colour)>
        {
            public Line Add(string text, ConsoleColor colour) { Add((text, colour)); return this; }
            public int Length => this.Sum(s => s.text.Length);
        }

        private static Line Rule() => new Line().Add("  " + new string('━', Width), ConsoleColor.DarkYellow);
        private static Line Blank() => new Line();
        /// <summary>
        /// Example: "R  U  N  E  H  E  I  M" is 22 characters, so the pad is (72 - 22) / 2 + 2 = 27
        /// spaces. A line longer than Width still gets 2.
        /// </summary>
        private static Line Centre(Line l) { int pad = Math.Max(0, (Width - l.Length) / 2) + 2; var x = new Line().Add(new string(' ', pad), ConsoleColor.Gray); x.AddRange(l); return x; }

        // BepInEx shipped these as either properties or fields depending on version.
        private static object Static(string name)
        {
            // Tries a property first, then a field; returns null if neither exists.
            var p = ConsoleManagerType?.GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (p != null) return p.GetValue(null, null);
            return ConsoleManagerType?.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null);
        }

        private static TextWriter ConsoleOut()
        {
            // Returns the stream only when ConsoleActive reads as a true bool.
            return Static("ConsoleActive") is bool on && on ? Static("ConsoleStream") as TextWriter : null;
        }

        /// <summary>
        /// A failure to set the colour is swallowed, so the text is still written.
        /// </summary>
        private static void Colour(ConsoleColor c) { try { SetColour?.Invoke(null, new object[] { c }); } catch { } }

        /// <summary>
        /// Writes the lines in colour to the console and the plain text to the disk
        /// listeners. Without a console, or without colours, the text goes through
        /// the ordinary log instead.
        /// </summary>
        private static void Write(List<Line> lines, LogLevel level)
        {
            var sb = new StringBuilder();
            // Each line starts with a newline and loses trailing spaces, so the block begins on
            // its own line after the log prefix.
            foreach (var l in lines) sb.Append('\n').Append(string.Concat(l.Select(s => s.text)).TrimEnd());

            TextWriter w = null;
            try { w = ConsoleOut(); } catch { }
            if (w == null || SetColour == null)
            {
                // No console (or no colours): log it the ordinary way.
                RhLogFilter.Bypass = true;
                // Bypass is cleared in finally, even when logging throws.
                try { Plugin.Log.Log(level, sb.ToString()); } finally { RhLogFilter.Bypass = false; }
                return;
            }

            // The disk listeners are handed the plain text directly rather than
            // being switched off and on around the console write.
            var ev = new LogEventArgs(sb.ToString(), level, Plugin.Log);
            RhLogFilter.Bypass = true;
            foreach (var d in RhLogFilter.DiskTargets) try { d.LogEvent(null, ev); } catch { }
            RhLogFilter.Bypass = false;

            // Write errors are swallowed, and the finally resets the colour to Gray so later
            // console output doesn't keep the last segment's colour.
            try
            {
                foreach (var line in lines)
                {
                    foreach (var (text, colour) in line) { Colour(colour); w.Write(text); }
                    w.Write(Environment.NewLine);
                }
                w.Flush();
            }
            catch { }
            finally { Colour(ConsoleColor.Gray); }
        }

        internal static void Banner(GameObject host)
        {
            Clock.Start();
            counter = new ErrorCounter();
            // Registered globally, so errors logged by any source while the other plugins load are
            // counted until WriteSummary removes it.
            BepInEx.Logging.Logger.Listeners.Add(counter);

            Write(new List<Line>
            {
                Blank(), Rule(), Blank(),
                Centre(new Line().Add("R  U  N  E  H  E  I  M", ConsoleColor.Yellow)),
                Blank(),
                Centre(new Line().Add(Plugin.ModName + " " + Plugin.Version, ConsoleColor.Gray)),
                Centre(new Line().Add("loading the Runeheim mods ...", ConsoleColor.DarkGray)),
                Rule(), Blank()
            }, LogLevel.Info);

            // Its Start runs after every Awake, which is when WriteSummary has the full plugin
            // list.
            host.AddComponent<Summary>();
        }

        private static void WriteSummary()
        {
            Clock.Stop();
            // Removed here, so errors logged after the summary are not counted.
            if (counter != null) BepInEx.Logging.Logger.Listeners.Remove(counter);

            // The core comes first, then the rest by name, ignoring case.
            var plugins = Chainloader.PluginInfos.Values
                .Where(p => p.Metadata.GUID.StartsWith("welnelix.", StringComparison.OrdinalIgnoreCase))
                .OrderBy(p => p.Metadata.GUID == Plugin.Guid ? 0 : 1)
                .ThenBy(p => p.Metadata.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();

            // Name column: the longest name plus 2, at least 26. DefaultIfEmpty keeps Max from
            // throwing with no plugins, which gives 26.
            int width = Math.Max(26, plugins.Select(p => p.Metadata.Name.Length).DefaultIfEmpty(0).Max() + 2);
            int trouble = 0;

            var lines = new List<Line>
            {
                Blank(),
                Centre(new Line().Add("◊  ", ConsoleColor.DarkYellow).Add("the Runeheim mods", ConsoleColor.White).Add("  ◊", ConsoleColor.DarkYellow)),
                Blank()
            };

            foreach (var p in plugins)
            {
                int errors = Errors(p);
                bool notLoaded = p.Instance == null;
                // A plugin falters when it has no instance or logged an error; each falter raises
                // trouble and reddens its name.
                bool faltered = notLoaded || errors > 0;
                if (faltered) trouble++;

                var line = new Line()
                    .Add("           ", ConsoleColor.Gray)
                    .Add(p.Metadata.Name.PadRight(width), faltered ? ConsoleColor.Red : ConsoleColor.Gray)
                    .Add(p.Metadata.Version.ToString().PadRight(10), ConsoleColor.DarkYellow);

                // Only one status shows, in this order: not loaded, errors, then note. A faltered
                // plugin's note is not printed.
                if (notLoaded) line.Add("faltered: did not load", ConsoleColor.Red);
                else if (errors > 0) line.Add($"faltered: {errors} error{(errors == 1 ? "" : "s")} while loading", ConsoleColor.Red);
                else if (Notes.TryGetValue(p.Metadata.GUID, out string note) && !string.IsNullOrEmpty(note))
                    line.Add(note, ConsoleColor.DarkCyan);

                lines.Add(line);
            }
            if (plugins.Count == 0) lines.Add(Centre(new Line().Add("(no Runeheim mods found)", ConsoleColor.DarkGray)));

            // Example: 3 mods with 1 faltered reads "3 mods · 1 faltered · 40 plugins · 2.3 s";
            // the plugin count covers every loaded plugin, not just these.
            var foot = new Line().Add($"{plugins.Count} mod{(plugins.Count == 1 ? "" : "s")}  ·  ", ConsoleColor.DarkGray);
            if (trouble > 0) foot.Add($"{trouble} faltered", ConsoleColor.Red).Add("  ·  ", ConsoleColor.DarkGray);
            foot.Add($"{Chainloader.PluginInfos.Count} plugins  ·  {Clock.Elapsed.TotalSeconds:0.0} s", ConsoleColor.DarkGray);

            lines.AddRange(new[] { Blank(), Rule(), Blank(),
                Centre(new Line().Add("R U N E H E I M     L O A D E D", trouble == 0 ? ConsoleColor.Yellow : ConsoleColor.Red)),
                Blank(), Centre(foot), Rule(), Blank() });

            // Any falter raises the whole summary to Warning.
            Write(lines, trouble == 0 ? LogLevel.Info : LogLevel.Warning);
        }

        internal static int Errors(PluginInfo p)
        {
            // Matched by the plugin's Metadata.Name, ignoring case; errors logged under a
            // different source name count as zero.
            return counter != null && counter.Errors.TryGetValue(p.Metadata.Name, out int n) ? n : 0;
        }

        /// <summary>Counts errors per source. Nothing is suppressed; this only listens.</summary>
        private class ErrorCounter : ILogListener
        {
            public readonly Dictionary<string, int> Errors = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            public void LogEvent(object sender, LogEventArgs e)
            {
                // Only Error or Fatal events that have a source are counted.
                if ((e.Level & (LogLevel.Error | LogLevel.Fatal)) == 0 || e.Source == null) return;
                // A missing entry leaves n at 0, so the first error stores 1.
                Errors.TryGetValue(e.Source.SourceName, out int n);
                Errors[e.Source.SourceName] = n + 1;
            }
            public void Dispose() { }
        }

        private class Summary : MonoBehaviour
        {
            // Plugin scripts register as Awake runs, while BepInEx loads the last of
            // them afterwards. Start runs once every Awake has finished, so the list
            // is complete and nothing is hidden from it.
            private void Start()
            {
                // Static guard, so the summary is written at most once.
                if (summarised) return;
                summarised = true;
                try { WriteSummary(); } catch (Exception e) { Plugin.Log.LogWarning("Runeheim summary: " + e.Message); }
            }
        }
    }
}
