// Stand-in for the plugin loader's (BepInEx) configuration: a .cfg file that Bind reads and rewrites.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        public readonly string ConfigFilePath;
        // (section, key) -> the raw text read from the file, or the bound ConfigEntry.
        private readonly Dictionary<(string, string), object> items = new();

        public ConfigFile(string path)
        {
            ConfigFilePath = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line[1..^1].Trim();
                else if (!line.StartsWith("#") && eq > 0) items[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Binding a key a second time makes a new entry that starts from the default, since
            // the stored value is then no longer text; BepInEx returns the entry already bound.
            items.TryGetValue((section, key), out object old);
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (old is string text)
                try { entry.value = (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text, true) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)); }
                catch (Exception) { } // unparsable: the default
            items[(section, key)] = entry;
            Save();
            return entry;
        }

        internal static string Format(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        internal void Save() => File.WriteAllText(ConfigFilePath, string.Concat(items.GroupBy(p => p.Key.Item1).Select(g =>
            $"[{g.Key}]\n\n" + string.Concat(g.Select(p => p.Value is string s ? $"{p.Key.Item2} = {s}\n\n" : p.Value.ToString())))));
    }

    public sealed class ConfigEntry<T>
    {
        private readonly ConfigFile file;
        public readonly string Section, Key, Description;
        public readonly T DefaultValue;
        internal T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
        {
            this.file = file; Section = section; Key = key; DefaultValue = value = defaultValue; Description = description;
        }

        public T Value { get => value; set { this.value = value; file.Save(); } }

        // The entry as written in the file.
        public override string ToString() =>
            $"## {Description}\n# Setting type: {typeof(T).Name}\n# Default value: {ConfigFile.Format(DefaultValue)}\n{Key} = {ConfigFile.Format(value)}\n\n";
    }
}
