// Stand-in for BepInEx.Configuration.ConfigFile: binds settings to a .cfg file, reads and writes it,
// keeps values no bound setting claimed as orphaned entries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly object _ioLock = new object();
        private bool _reloading;
        internal bool Quiet;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        // Values read from the file whose section and key no bound setting has (yet).
        private Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        // Returns the entry already bound under the definition; a new entry takes its value from a
        // matching orphan, which is then dropped.
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            // Only this overload is offered here, while BepInEx also has Bind overloads that take
            // the section and key as separate strings, with a description string or a
            // ConfigDescription.
            lock (_ioLock)
            {
                // A setting that is already bound under another type throws
                // InvalidOperationException here, while BepInEx's cast of the existing entry
                // throws InvalidCastException.
                if (_entries.TryGetValue(configDefinition, out ConfigEntryBase existing))
                    return existing as ConfigEntry<T> ?? throw new InvalidOperationException(
                        $"{configDefinition} is already bound as {existing.SettingType.Name}, not {typeof(T).Name}.");
                var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
                _entries[configDefinition] = entry;
                if (OrphanedEntries.Remove(configDefinition, out string text))
                {
                    Quiet = true;
                    try { entry.SetSerializedValue(text); }
                    finally { Quiet = false; }
                }
                if (SaveOnConfigSet) Save();
                return entry;
            }
        }

        // Writes every section sorted by name, each setting with its description and default.
        public void Save()
        {
            lock (_ioLock)
            {
                var sections = _entries.Values.Select(e => (e.Definition, Entry: e, Text: (string)null))
                    .Concat(OrphanedEntries.Select(o => (Definition: o.Key, Entry: (ConfigEntryBase)null, Text: o.Value)))
                    .GroupBy(x => x.Definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal);
                string folder = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
                using var writer = new StreamWriter(ConfigFilePath, false);
                foreach (var section in sections)
                {
                    // No header naming the owning plugin is written, while BepInEx starts the file
                    // with the plugin's name, version and GUID when the file has plugin metadata.
                    writer.WriteLine("[" + section.Key + "]");
                    writer.WriteLine();
                    foreach (var item in section.OrderBy(x => x.Definition.Key, StringComparer.Ordinal))
                    {
                        if (item.Entry != null) item.Entry.WriteTo(writer);
                        else writer.WriteLine(item.Definition.Key + " = " + item.Text);
                        writer.WriteLine();
                    }
                }
            }
        }

        // Re-reads the file: bound settings take its values, unknown keys become orphans.
        public void Reload()
        {
            lock (_ioLock)
            {
                OrphanedEntries.Clear();
                _reloading = true;
                try
                {
                    string section = string.Empty;
                    foreach (string raw in File.ReadAllLines(ConfigFilePath))
                    {
                        string line = raw.Trim();
                        if (line.Length == 0 || line.StartsWith('#')) continue;
                        if (line.StartsWith('[') && line.EndsWith(']'))
                        {
                            section = line.Substring(1, line.Length - 2).Trim();
                            continue;
                        }
                        int split = line.IndexOf('=');
                        if (split < 0) continue;
                        var definition = new ConfigDefinition(section, line.Substring(0, split).Trim());
                        string value = line.Substring(split + 1).Trim();
                        if (_entries.TryGetValue(definition, out ConfigEntryBase entry)) entry.SetSerializedValue(value);
                        else OrphanedEntries[definition] = value;
                    }
                }
                finally
                {
                    // No ConfigReloaded event follows the read, while BepInEx's ConfigFile raises
                    // one when Reload finishes.
                    _reloading = false;
                }
            }
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
            if (SaveOnConfigSet && !_reloading) Save();
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
