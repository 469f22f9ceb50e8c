using System.Collections.Generic;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;

namespace SkillsReworked.UI.SkillPanel.Admin
{
    /// <summary>
    /// Holds editor changes until they are explicitly applied. Keyed so each skill has at most
    /// one pending change, and so a change can be cancelled without remembering what it replaced.
    /// </summary>
    public static class AdminAssignmentSession
    {
        /// <summary>
        /// Point-in-time copy of both pending maps, taken so an edit can later be rolled back with
        /// Restore.
        /// </summary>
        public sealed class Copy
        {
            internal readonly Dictionary<Skills.SkillType, AttributeId?> Attributes;
            internal readonly Dictionary<Skills.SkillType, bool> Xp;

            internal Copy(
                Dictionary<Skills.SkillType, AttributeId?> attributes,
                Dictionary<Skills.SkillType, bool> xp)
            {
                // Copied rather than referenced, so later Assign or ToggleXp calls on the live
                // maps do not alter a snapshot already taken.
                Attributes = new Dictionary<Skills.SkillType, AttributeId?>(attributes);
                Xp = new Dictionary<Skills.SkillType, bool>(xp);
            }
        }

        /// <summary>
        /// The multiplayer session these edits were made against. The config describes the joined
        /// server, so a client who joins a different one must not keep editing the first server's
        /// map. Dictionaries are static, so they outlive the connection on their own.
        /// </summary>
        private static ZNet _session;

        /// <summary>
        /// A null value is a real pending change meaning "no group", distinct from the key being
        /// absent, which means "unchanged".
        /// </summary>
        private static readonly Dictionary<Skills.SkillType, AttributeId?> Attributes =
            new Dictionary<Skills.SkillType, AttributeId?>();

        /// <summary>
        /// Holds only choices that differ from GrantsLevelXp; a key's presence is itself the
        /// changed flag.
        /// </summary>
        private static readonly Dictionary<Skills.SkillType, bool> XpWanted =
            new Dictionary<Skills.SkillType, bool>();

        public static IReadOnlyDictionary<Skills.SkillType, AttributeId?> PendingAttributes => Attributes;
        public static IReadOnlyDictionary<Skills.SkillType, bool> PendingXp => XpWanted;

        /// <summary>
        /// Editing needs the config switch, debug mode and an open developer console with cheats
        /// enabled, so it is limited to debug-mode sessions.
        /// </summary>
        public static bool IsAvailable => ModConfig.AdminEditEnabled
                                          && Player.m_debugMode
                                          && Console.instance != null
                                          && Console.instance.IsCheatsEnabled();

        /// <summary>
        /// Counts a skill twice when both its group and its XP choice are pending, so this is a
        /// count of changes, not of skills.
        /// </summary>
        public static int ChangeCount => Attributes.Count + XpWanted.Count;

        /// <summary>Call whenever an assignment can be reached, so stale edits never survive a disconnect.</summary>
        public static void Validate()
        {
            // Discards only when something is pending, so an empty session is left alone. It
            // discards when availability is lost or when ZNet.instance is no longer the session
            // the edits were made against.
            if (ChangeCount > 0 && (IsAvailable == false || _session != ZNet.instance))
            {
                Discard();
            }
        }

        public static AttributeId? GetCurrentAttribute(Skills.SkillType type)
        {
            // Unmapped skills come back as null, which GetEffectiveAttribute and Assign treat as
            // "no group".
            return AttributeMappingService.TryGetAttributeFor(type, out AttributeId attribute)
                ? attribute
                : (AttributeId?)null;
        }

        public static AttributeId? GetEffectiveAttribute(Skills.SkillType type)
        {
            // TryGetValue separates a pending null, meaning moved out of every group, from no
            // pending entry, which falls back to the live mapping.
            return Attributes.TryGetValue(type, out AttributeId? pending) ? pending : GetCurrentAttribute(type);
        }

        public static bool IsAttributeChanged(Skills.SkillType type) => Attributes.ContainsKey(type);

        public static void Assign(Skills.SkillType type, AttributeId? target)
        {
            // Stamped on every edit, so Validate can compare the session against the current
            // connection.
            _session = ZNet.instance;

            // Dropping a skill back onto its group is the same as never having moved it.
            if (target == GetCurrentAttribute(type))
            {
                Attributes.Remove(type);
            }
            else
            {
                Attributes[type] = target;
            }

            // A group that is paid out as one lump cannot honour a per-skill XP choice, so the
            // choice is withdrawn rather than silently contradicting the checkbox on screen.
            if (target != null)
            {
                // Any pending XP choice is removed once the skill goes into a group, even if that
                // group is the one it already had.
                XpWanted.Remove(type);
            }
        }

        public static bool GetEffectiveXp(Skills.SkillType type)
        {
            return XpWanted.TryGetValue(type, out bool pending)
                ? pending
                : AttributeMappingService.GrantsLevelXp(type);
        }

        public static bool IsXpChanged(Skills.SkillType type) => XpWanted.ContainsKey(type);

        public static void ToggleXp(Skills.SkillType type)
        {
            _session = ZNet.instance;

            // Flips the effective value, so a second toggle returns the skill to the shipped
            // setting and removes its entry.
            bool wanted = GetEffectiveXp(type) == false;

            // Returning to the shipped behaviour is stored as absence, keeping the config minimal.
            if (wanted == AttributeMappingService.GrantsLevelXp(type))
            {
                XpWanted.Remove(type);
            }
            else
            {
                XpWanted[type] = wanted;
            }
        }

        public static void Discard()
        {
            Attributes.Clear();
            XpWanted.Clear();
        }

        public static Copy Snapshot()
        {
            return new Copy(Attributes, XpWanted);
        }

        public static void Restore(Copy copy)
        {
            // Clears first, so entries made after the snapshot do not survive the restore.
            Discard();
            foreach (KeyValuePair<Skills.SkillType, AttributeId?> kvp in copy.Attributes) Attributes[kvp.Key] = kvp.Value;
            foreach (KeyValuePair<Skills.SkillType, bool> kvp in copy.Xp) XpWanted[kvp.Key] = kvp.Value;
        }

        /// <summary>One human-readable line per pending change, for the confirmation popup.</summary>
        public static List<string> Describe()
        {
            List<string> lines = new List<string>();
            Localization localization = Localization.instance;

            // Attribute lines always come before XP lines. Within each kind, the order follows
            // dictionary enumeration.
            foreach (KeyValuePair<Skills.SkillType, AttributeId?> change in Attributes)
            {
                // The localized template takes the skill name, the current group and the pending
                // group as {0}, {1} and {2}.
                lines.Add(string.Format(
                    localization.Localize("$m2_sr_admin_change_attribute"),
                    AttributeMappingService.GetDisplayName(change.Key),
                    AttributeLabel(GetCurrentAttribute(change.Key)),
                    AttributeLabel(change.Value)));
            }

            foreach (KeyValuePair<Skills.SkillType, bool> change in XpWanted)
            {
                string key = change.Value ? "$m2_sr_admin_change_xp_on" : "$m2_sr_admin_change_xp_off";
                lines.Add(string.Format(localization.Localize(key), AttributeMappingService.GetDisplayName(change.Key)));
            }

            return lines;
        }

        public static string AttributeLabel(AttributeId? attribute)
        {
            return attribute == null ? Localization.instance.Localize("$m2_sr_admin_none") : AttributeRegistry.GetDisplayName(attribute.Value);
        }
    }
}
