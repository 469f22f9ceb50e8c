using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using SkillsReworked.Bootstrap;
using SkillsReworked.Integration.JotunnSync;
using SkillsReworked.UI.SkillPanel.Admin;

namespace SkillsReworked.Systems.Attributes
{
    /// <summary>
    /// The admin save that writes the pending skill assignment (<see cref="AdminAssignmentSession" />)
    /// into the config lists so it survives the next reload.
    ///
    /// Every attribute list is rewritten through <see cref="SkillListText" />: its own entries
    /// and their order survive, assigned skills are added (<c>name (id)</c>) and moved ones removed.
    /// The Level XP list is reconciled to the pending Level XP toggles the same way.
    ///
    /// Applied as one batch and pushed to connected players; if the push fails the old values
    /// and the session are restored.
    /// </summary>
    public static class AttributeConfigWriter
    {
        public enum Result { Applied, NothingChanged, NotAdmin, SyncFailed }

        /// <summary>
        /// Rewrites every list whose value differs from the live config
        /// (<see cref="ComputeNewValues" />). The pending session is discarded.
        /// </summary>
        public static Result Apply()
        {
            // The admin check comes first, so a non-admin call leaves the pending session
            // untouched.
            if (!Jotunn.Managers.SynchronizationManager.Instance.PlayerIsAdmin) return Result.NotAdmin;
            if (!JotunnConfigSync.IsAvailable) return Result.SyncFailed;

            var newValues = ComputeNewValues();
            // Entries whose value would not change are left out of the batch.
            var changed = newValues.Where(kv => kv.Key.Value != kv.Value).ToList();

            // Kept so the session can be brought back if the push fails.
            var snapshot = AdminAssignmentSession.Snapshot();
            // The session is discarded even when nothing changed, so a no-op save still clears the
            // pending edits.
            AdminAssignmentSession.Discard();
            if (changed.Count == 0) return Result.NothingChanged;

            // Only changed entries are snapshotted, which is all a rollback has to restore.
            var oldValues = changed.ToDictionary(kv => kv.Key, kv => kv.Key.Value);

            SkillsReworkedPlugin.ApplyConfigBatch(() =>
            {
                foreach (var kv in changed) kv.Key.Value = kv.Value;
            });

            // Values are applied locally before the push because the push sends the current config
            // values.
            if (!JotunnConfigSync.Send())
            {
                // Nothing went out: the host's own config must not claim otherwise.
                AdminAssignmentSession.Restore(snapshot);
                SkillsReworkedPlugin.ApplyConfigBatch(() =>
                {
                    foreach (var kv in oldValues) kv.Key.Value = kv.Value;
                });
                return Result.SyncFailed;
            }

            return Result.Applied;
        }

        /// <summary>
        /// The config values the pending assignment requires, keyed by entry: every attribute list
        /// reconciled to the pending assignment, and the Level XP list reconciled to the
        /// pending Level XP toggles.
        /// </summary>
        private static Dictionary<ConfigEntry<string>, string> ComputeNewValues()
        {
            var newValues = new Dictionary<ConfigEntry<string>, string>();

            var pending = AdminAssignmentSession.PendingAttributes
                .Where(kv => kv.Value != AdminAssignmentSession.GetCurrentAttribute(kv.Key))
                .ToList();
            // Every moved skill is removed from every list, including its destination, and is then
            // appended again there; this puts its entry at the end in canonical text.
            var assignedIds = new HashSet<int>(pending.Select(kv => (int)kv.Key));

            foreach (var attribute in AttributeRegistry.All)
            {
                var add = pending.Where(kv => kv.Value == attribute)
                    .Select(kv => new KeyValuePair<int, string>(
                        (int)kv.Key, AttributeMappingService.GetConfigEntryText(kv.Key)))
                    .ToList();
                var entry = ModConfig.AttributeSkillsEntry(attribute);
                // Every list gets a value here, even unchanged ones; Apply filters those out by
                // comparing with the live value.
                newValues[entry] = SkillListText.Rewrite(entry.Value, ResolveEntry, assignedIds, add);
            }

            // A pending Level XP enable is added to the Level XP list, a pending disable removed.
            var vanillaAdd = new List<KeyValuePair<int, string>>();
            var removeFromVanilla = new HashSet<int>();
            foreach (var kv in AdminAssignmentSession.PendingXp)
                if (kv.Value) vanillaAdd.Add(new KeyValuePair<int, string>(
                    (int)kv.Key, AttributeMappingService.GetConfigEntryText(kv.Key)));
                else removeFromVanilla.Add((int)kv.Key);
            var vanillaEntry = ModConfig.LevelXpSkillsEntry;
            newValues[vanillaEntry] = SkillListText.Rewrite(
                vanillaEntry.Value, ResolveEntry, removeFromVanilla, vanillaAdd);

            return newValues;
        }

        /// <summary>Typed resolution for the rewrite's membership comparison — parses only,
        /// never touches the live mapping caches.</summary>
        internal static int? ResolveEntry(string entry)
        {
            // This goes through the same resolution as the mapping, so membership in a rewrite
            // agrees with how the list will be read back.
            return AttributeMappingService.ResolveEntry(entry) is Skills.SkillType t ? (int)t : (int?)null;
        }
    }
}
