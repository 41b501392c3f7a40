using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RuneheimCore
{
    /// <summary>
    /// Translations for the Runeheim mods.
    ///
    /// The game's language tables only cover the game's own words. Every mod ships
    /// its strings in English, so a Chinese server saw English inside the Chinese
    /// interface. This reads <c>&lt;language&gt;.json</c> from every registered
    /// translations folder and translates what goes through the game's
    /// <c>Localization.Localize</c> and anything that was already drawn.
    ///
    /// English is untouched, so a mod without a catalogue costs nothing.
    /// </summary>
    public static class RhLoc
    {
        /// <summary>Register a folder of translation files. The core's own
        /// <c>translations</c> folder is added at start; other plugins pass theirs.</summary>
        public static void AddFolder(string folder)
        {
            // Empty paths and duplicates are ignored. Clearing loadedLang makes the next Load
            // reread every folder, the new one included.
            if (string.IsNullOrEmpty(folder) || folders.Contains(folder)) return;
            folders.Add(folder);
            loadedLang = null;
        }

        public static string Language => Localization.instance == null ? "English" : Localization.instance.GetSelectedLanguage();

        /// <summary>Is there anything to do? English never pays for translation.</summary>
        public static bool Active
        {
            get
            {
                // Language and Load are checked at most once per frame, so a change shows up on
                // the next frame.
                if (checkedFrame == Time.frameCount) return active;
                checkedFrame = Time.frameCount;
                string lang = Language;
                // English: nothing to do. Anything else: take whatever the current
                // language has, including a partial one, and pass the rest through.
                active = lang != "English" && Load(lang);
                return active;
            }
        }

        private static string loadedLang;
        private static bool active;
        private static int checkedFrame = -1;

        private static readonly List<string> folders = new List<string>();
        private static readonly Dictionary<string, string> exact = new Dictionary<string, string>();
        private static readonly List<(Regex pattern, string template)> templates = new List<(Regex pattern, string template)>();
        private static readonly Dictionary<string, string> cache = new Dictionary<string, string>();

        private static bool Load(string lang)
        {
            // Same language: the files are not read again. A language with no entries stays
            // inactive without touching the disk.
            if (loadedLang == lang) return exact.Count > 0;
            loadedLang = lang;
            // Every table is cleared together so nothing from the previous language survives.
            exact.Clear(); templates.Clear(); cache.Clear();

            foreach (string folder in folders)
            {
                string file = Path.Combine(folder, lang + ".json");
                if (!File.Exists(file)) continue;
                try
                {
                    // Later folders override earlier ones for the same key. A file that fails to
                    // parse contributes nothing and is logged.
                    foreach (var kv in Json(File.ReadAllText(file))) exact[kv.Key] = kv.Value;
                }
                catch (Exception e) { Plugin.Log.LogWarning($"Translation {file}: {e.Message}"); }
            }

            // "{0}" templates become patterns with named captures so the rest of the
            // sentence still translates around them.
            foreach (var kv in exact)
            {
                // Only keys containing "{0}" become templates. A key with only "{1}" is matched
                // exactly.
                if (!kv.Key.Contains("{0}")) continue;
                // Example: "Cycle: {0}s" escapes to "Cycle:\ \{0}s" and becomes "^Cycle:\
                // (?<a0>.*?)s$". Regex.Escape leaves '}' unescaped, which is why the pattern ends
                // in a bare '}'.
                string pattern = "^" + Regex.Replace(Regex.Escape(kv.Key), @"\\\{(\d+)}",
                    m => "(?<a" + m.Groups[1].Value + ">.*?)") + "$";
                // A pattern that fails to build is dropped; its key still matches exactly.
                try { templates.Add((new Regex(pattern, RegexOptions.Singleline | RegexOptions.CultureInvariant), kv.Value)); }
                catch { }
            }
            // Longest pattern first, so "Cycle: 1 ({0}s)" wins over "Cycle: {0}s".
            templates.Sort((a, b) => b.pattern.ToString().Length.CompareTo(a.pattern.ToString().Length));
            // Logged only when the language has at least one entry.
            if (exact.Count > 0)
                Plugin.Log.LogInfo($"{lang}: {exact.Count} translated lines from {folders.Count} Runeheim mods ({templates.Count} templates)");
            return exact.Count > 0;
        }

        /// <summary>
        /// The translation for a string. Returns the original when there isn't one,
        /// so it can be called unconditionally.
        ///
        /// Single lines translate, and so do the lines inside a longer text:
        /// descriptions, shipped as whole paragraphs, were passing through untouched
        /// behind their translated headings until this said so.
        /// </summary>
        public static string T(string en)
        {
            // Null, empty, English, or a language without entries: returned unchanged.
            if (string.IsNullOrEmpty(en) || !Active) return en;
            // Misses are cached too (r == en), so text that doesn't translate costs one lookup
            // after the first time.
            if (cache.TryGetValue(en, out string hit)) return hit;

            string r = Whole(en);
            // Line by line only when the whole text has no translation. Lines without one stay as
            // they are.
            if (r == null && en.IndexOf('\n') >= 0)
            {
                // With "\r\n" each line keeps its '\r'. Whole's trimmed match still finds it and
                // keeps the '\r'.
                string[] lines = en.Split('\n');
                bool any = false;
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = Whole(lines[i]);
                    if (line != null) { lines[i] = line; any = true; }
                }
                if (any) r = string.Join("\n", lines);
            }
            r = r ?? en;

            // Cleared wholesale rather than trimmed. Text with changing numbers would otherwise
            // grow the cache without bound.
            if (cache.Count > 6000) cache.Clear();
            cache[en] = r;
            return r;
        }

        private static string Whole(string en)
        {
            if (exact.TryGetValue(en, out string hit)) return hit;

            // Whitespace around the string is common and shouldn't defeat a match.
            string trimmed = en.Trim();
            // Example: "  Sword " misses, "Sword" hits, and the replacement keeps the surrounding
            // spaces.
            if (trimmed.Length > 0 && trimmed.Length != en.Length && exact.TryGetValue(trimmed, out hit))
                return en.Replace(trimmed, hit);

            // Long text skips the templates, whose lazy captures cost more the longer the input.
            if (en.Length > 400) return null;
            foreach (var t in templates)
            {
                // The first match wins, and the list is sorted longest pattern first.
                var m = t.pattern.Match(en);
                if (!m.Success) continue;
                return Regex.Replace(t.template, @"\{(\d+)}", g =>
                {
                    var cap = m.Groups["a" + g.Groups[1].Value];
                    // A placeholder in the translation with no capture in the key is left as
                    // written.
                    if (!cap.Success) return g.Value;
                    // A value like a skill or zone name ought to translate too.
                    return exact.TryGetValue(cap.Value, out string v) ? v : cap.Value;
                });
            }
            return null;
        }

        /// <summary>
        /// Translated text is often longer than English, which stops it fitting. When
        /// the text no longer fits its label, shrink it a little, down to 70%. Only
        /// when it doesn't fit: English keeps its exact size so the interface is
        /// unchanged there.
        /// </summary>
        public static void Fit(TMP_Text t, float baseSize)
        {
            if (t == null) return;

            // Auto-sizing already on: only lower its floor to 70% of the base, never raise it.
            // Example: base 20 gives a floor of 14.
            if (t.enableAutoSizing)
            {
                if (t.fontSizeMin > baseSize * 0.7f) t.fontSizeMin = baseSize * 0.7f;
                return;
            }
            var rect = t.rectTransform.rect;
            bool noWrap = t.textWrappingMode == TextWrappingModes.NoWrap
                     || t.overflowMode == TextOverflowModes.Ellipsis || t.overflowMode == TextOverflowModes.Truncate;
            // Width 0 measures a single line; wrapped text is measured at the label's width.
            var fit = t.GetPreferredValues(t.text, noWrap ? 0 : Mathf.Max(1, rect.width), 0);
            // A rect of 1 or less hasn't been laid out yet, so nothing is judged too big. The 0.5
            // allows for rounding.
            bool tooBig = noWrap ? rect.width > 1 && fit.x > rect.width + .5f
                                  : rect.height > 1 && fit.y > rect.height + .5f;
            if (!tooBig) return;

            t.enableAutoSizing = true;
            t.fontSizeMax = baseSize;
            t.fontSizeMin = baseSize * 0.7f;
        }

        public static void Fit(Text t, int baseSize)
        {
            // Best-fit already on is left alone.
            if (t == null || t.resizeTextForBestFit) return;
            var rect = t.rectTransform.rect;
            if (rect.width <= 1) return;
            // Only when the translation is actually too wide or too tall: English
            // keeps its exact size so the interface is unchanged there.
            if (t.preferredWidth <= rect.width + 0.5f)
            {
                if (t.horizontalOverflow == HorizontalWrapMode.Overflow) return;
                if (t.preferredHeight <= rect.height + 0.5f || rect.height <= 1) return;
            }
            t.resizeTextForBestFit = true;
            t.resizeTextMaxSize = baseSize;
            // Never below 6. Example: base 10 gives 7; base 8 gives round(5.6) = 6.
            t.resizeTextMinSize = Mathf.Max(6, Mathf.RoundToInt(baseSize * 0.7f));
        }

        // ------------------------------------------------------------------
        // Hooks
        // ------------------------------------------------------------------
        internal static void Patch(Harmony h)
        {
            // If patching fails, only the lookup goes untranslated; RhLocText still covers drawn
            // labels.
            try { h.CreateClassProcessor(typeof(LocalizePatch)).Patch(); }
            catch (Exception e) { Plugin.Log.LogWarning($"Translations: the game's lookup isn't covered: {e.Message}"); }
        }

        /// <summary>
        /// Only the single-string overload is patched.
        /// </summary>
        [HarmonyPatch(typeof(Localization), nameof(Localization.Localize), new[] { typeof(string) })]
        private static class LocalizePatch
        {
            // We translate what the game asks of Localization. Every call costs, so
            // the cheap checks come first.
            private static void Postfix(ref string __result)
            {
                // Results of one character or less are skipped before the Active check.
                if (__result == null || __result.Length <= 1) return;
                if (!RhLoc.Active) return;
                __result = RhLoc.T(__result);
            }
        }

        // ------------------------------------------------------------------
        // The format: {"Text": "Translation"}. Keys may use {0}, {1} in either
        // string. Like the other Runeheim mods' translations, hand-editable.
        // ------------------------------------------------------------------
        private static Dictionary<string, string> Json(string s)
        {
            var map = new Dictionary<string, string>();
            int i = 0;
            // Skips to the next quote, then reads until an unescaped quote. Anything between
            // strings (commas, braces) is ignored.
            Func<string> str = () =>
            {
                while (i < s.Length && s[i] != '"') i++;
                i++;
                var b = new StringBuilder();
                while (i < s.Length && s[i] != '"')
                {
                    char c = s[i++];
                    if (c == '\\')
                    {
                        // A backslash at the very end throws; Load catches it and the file is
                        // skipped.
                        char d = s[i++];
                        switch (d)
                        {
                            case 'n': b.Append('\n'); break;
                            case 't': b.Append('\t'); break;
                            case 'r': b.Append('\r'); break;
                            case 'u': b.Append((char)Convert.ToInt32(s.Substring(i, 4), 16)); i += 4; break;
                            default: b.Append(d); break;
                        }
                    }
                    else b.Append(c);
                }
                i++;
                return b.ToString();
            };
            while (true)
            {
                // Pairs are read until no quote or no colon follows. A repeated key keeps its last
                // value.
                int open = s.IndexOf('"', i);
                if (open < 0) break;
                i = open;
                string key = str();
                int colon = s.IndexOf(':', i);
                if (colon < 0) break;
                i = colon + 1;
                map[key] = str();
            }
            return map;
        }
    }

    /// <summary>
    /// Text that is already written. Most mods here draw their labels once and then
    /// only change numbers, so the original language stays on screen after the
    /// language is switched. This keeps an eye on labels and re-translates them when
    /// the English under them changes. It costs one string comparison per label per
    /// frame, and nothing at all while the language is English.
    /// </summary>
    [DefaultExecutionOrder(10000)]
    public class RhLocText : MonoBehaviour
    {
        private TMP_Text tmp;
        private Text legacy;
        private string written;
        private float baseSize = -1f;

        private void Awake()
        {
            tmp = GetComponent<TMP_Text>();
            legacy = GetComponent<Text>();
        }

        /// <summary>
        /// Runs late in the frame, so text set by default-order scripts this frame is translated
        /// before drawing.
        /// </summary>
        private void LateUpdate()
        {
            if (!RhLoc.Active) return;
            string now = tmp != null ? tmp.text : legacy != null ? legacy.text : null;
            // Unchanged since the last check: one comparison and out.
            if (now == null || now == written) return;
            string translated = RhLoc.T(now);
            // Holds the translated text, so this component's own write doesn't trigger it again
            // next frame.
            written = translated;
            // Untranslated text keeps its size untouched.
            if (translated == now) return;
            if (tmp != null)
            {
                // Captured once, before any Fit, so later shrinking always starts from the label's
                // own size. With auto-sizing on, that is its maximum.
                if (baseSize < 0) baseSize = tmp.enableAutoSizing ? tmp.fontSizeMax : tmp.fontSize;
                tmp.text = translated;
                RhLoc.Fit(tmp, baseSize);
            }
            else
            {
                if (baseSize < 0) baseSize = legacy.resizeTextForBestFit ? legacy.resizeTextMaxSize : legacy.fontSize;
                legacy.text = translated;
                RhLoc.Fit(legacy, (int)baseSize);
            }
        }
    }

    /// <summary>Finds labels as scenes build. A find per frame was measurable, and
    /// new panels arrive between frames, so once a second is enough.</summary>
    internal class RhLocSweep : MonoBehaviour
    {
        private float next;
        private void Update()
        {
            // Unscaled time keeps the sweep running while the game is paused at timeScale 0.
            if (Time.unscaledTime < next) return;
            next = Time.unscaledTime + 1f;
            // The timer advances before this check, so English costs only a comparison per frame.
            if (!RhLoc.Active) return;
            foreach (TMP_Text t in FindObjectsByType<TMP_Text>(FindObjectsSortMode.None))
                if (t.GetComponent<RhLocText>() == null) t.gameObject.AddComponent<RhLocText>();
            foreach (Text t in FindObjectsByType<Text>(FindObjectsSortMode.None))
                if (t.GetComponent<RhLocText>() == null) t.gameObject.AddComponent<RhLocText>();
        }
    }
}
