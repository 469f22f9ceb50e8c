/*
 * Uses the config file's orphaned entries, which are values read from disk that no bound entry
 * claimed, to copy old values onto their new entries and to purge retired sections, saving only
 * when an orphan was removed.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;

namespace SkillsReworked.Bootstrap
{
    // Re-homes settings from config sections the mod no longer writes to their
    // new sections and drops entries of retired sections.
    internal static class ConfigMigration
    {
        public static void Apply(
            ConfigFile config,
            IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>> moves,
            IEnumerable<string> retiredSections)
        {
            // OrphanedEntries is not public, so it is read by reflection; if it is missing or
            // empty, there is nothing to migrate.
            var orphaned = AccessTools.Property(typeof(ConfigFile), "OrphanedEntries")
                ?.GetValue(config) as Dictionary<ConfigDefinition, string>;
            if (orphaned == null || orphaned.Count == 0)
            {
                return;
            }

            bool changed = false;
            var applied = new HashSet<ConfigEntryBase>();

            foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> move in moves)
            {
                if (!orphaned.TryGetValue(move.Key, out string serializedValue))
                {
                    continue;
                }

                orphaned.Remove(move.Key);
                changed = true;

                // When several old keys map to one entry, the first in moves order supplies the
                // value; the later ones are still removed from the orphans.
                if (!applied.Add(move.Value))
                {
                    continue;
                }

                move.Value.SetSerializedValue(serializedValue);
                SkillsReworkedPlugin.Log.LogInfo(
                    $"[SkillsReworked] Config: moved [{move.Key.Section}] {move.Key.Key} to [{move.Value.Definition.Section}] {move.Value.Definition.Key}.");
            }

            var retired = new HashSet<string>(retiredSections);
            // ToList copies the matching keys so the dictionary can be changed while looping.
            foreach (ConfigDefinition definition in orphaned.Keys.Where(d => retired.Contains(d.Section)).ToList())
            {
                orphaned.Remove(definition);
                changed = true;
            }

            if (changed)
            {
                // Saving writes the file without the removed orphans, so the old keys do not come
                // back.
                config.Save();
            }
        }
    }
}
