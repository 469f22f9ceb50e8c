using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn;

namespace SkillsReworked.Bootstrap
{
    /// <summary>
    /// One-time rehoming of settings whose Config section was renamed. The old values waiting in BepInEx's
    /// OrphanedEntries are carried to their new entries, so a player's tuning survives
    /// the rename without any manual editing of the .cfg file.
    /// </summary>
    internal static class ConfigMigration
    {
        public static void Apply(
            ConfigFile config,
            IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>> moves,
            IEnumerable<string> retiredSections)
        {
            // OrphanedEntries is not public, so it is read by reflection; a null result means
            // migration is skipped entirely.
            Dictionary<ConfigDefinition, string> orphans =
                AccessTools.Property(typeof(ConfigFile), "OrphanedEntries")?.GetValue(config) as Dictionary<ConfigDefinition, string>;
            if (orphans == null || orphans.Count == 0)
            {
                return;
            }

            bool changed = false;
            HashSet<ConfigEntryBase> moved = new HashSet<ConfigEntryBase>();

            foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> move in moves)
            {
                if (!orphans.TryGetValue(move.Key, out string serialized))
                {
                    continue;
                }

                // Whatever the outcome, the old file entry has been consumed: leaving it orphaned would only
                // invite a stale value to reappear later.
                orphans.Remove(move.Key);
                changed = true;

                // Several old keys can target one new entry; only the first one found in moves
                // sets the value, though later matches are still removed.
                if (!moved.Add(move.Value))
                {
                    continue;
                }

                move.Value.SetSerializedValue(serialized);
                Logger.LogInfo("[SkillsReworked] Config: moved [" + move.Key.Section + "] " + move.Key.Key
                    + " to [" + move.Value.Definition.Section + "] " + move.Value.Definition.Key + ".");
            }

            // Anything still orphaned in a retired section has no new home, so it is dropped.
            HashSet<string> retired = new HashSet<string>(retiredSections);
            foreach (ConfigDefinition orphan in orphans.Keys.Where(d => retired.Contains(d.Section)).ToList())
            {
                orphans.Remove(orphan);
                changed = true;
            }

            // Saving only on change avoids rewriting the .cfg file on every start.
            if (changed)
            {
                config.Save();
            }
        }
    }
}
