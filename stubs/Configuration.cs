// Stand-in for BepInEx's configuration: a plug-in's settings, read from and saved to
// BepInEx/config/<GUID>.cfg as "[Section]" headings and "Key = value" lines, "#" starting a comment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string section, string key), string> values = new Dictionary<(string, string), string>();
        private readonly Dictionary<(string section, string key), string> descriptions = new Dictionary<(string, string), string>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && eq > 0) values[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>The setting's value from the file, else its default; the file is saved with it.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(values.TryGetValue((section, key), out string raw)
                ? (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture) : defaultValue);
            values[(section, key)] = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
            descriptions[(section, key)] = description;
            Save();
            return entry;
        }

        private void Save()
        {
            var sb = new StringBuilder();
            foreach (var section in values.GroupBy(kv => kv.Key.section))
            {
                sb.Append('[').Append(section.Key).AppendLine("]").AppendLine();
                foreach (var kv in section)
                {
                    // Only the description goes above a key in this stub; BepInEx also writes the
                    // setting's type and default value as comments.
                    if (descriptions.TryGetValue(kv.Key, out string d)) sb.Append("## ").AppendLine(d);
                    sb.Append(kv.Key.key).Append(" = ").AppendLine(kv.Value).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, sb.ToString());
        }
    }

    public class ConfigEntry<T>
    {
        internal ConfigEntry(T value) { Value = value; }
        /// <summary>
        /// Read-only in this stub, unlike BepInEx, whose ConfigEntry.Value has a setter.
        /// </summary>
        public T Value { get; }
    }
}
