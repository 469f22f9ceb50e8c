/*
 * Holds the admin's unsent layout edits in two static dictionaries keyed by skill type. One holds
 * the pending attribute, where null means no attribute, and the other holds the pending XP switch.
 * An entry exists only while it differs from what AttributeMappingService reports. Assign and
 * ToggleXp write these entries, the Get*Effective methods lay them over the live values, and
 * Describe turns them into localized summary lines. Snapshot copies both dictionaries into a Copy,
 * and Restore clears the draft before writing a copy back. Validate empties the draft once the
 * mode stops being available or ZNet.instance is no longer the instance seen at the last edit.
 */
using System.Collections.Generic;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;

namespace SkillsReworked.UI.SkillPanel.Admin
{
    /// <summary>
    /// The draft layout the admin is assembling: which skill feeds which packed stat, and
    /// whether a skill still trains its own level. Only what differs from the live server
    /// config is kept here — anything looked up returns the live value.
    ///
    /// Every change and every revert goes through this class, and <see cref="Copy"/> is what
    /// makes the whole draft saveable and restorable.
    /// </summary>
    public static class AdminAssignmentSession
    {
        /// <summary>
        /// A null value is a real pending change that takes the skill off every attribute. That is
        /// why the value type is nullable and presence is tested with ContainsKey or TryGetValue
        /// rather than against null.
        /// </summary>
        private static readonly Dictionary<Skills.SkillType, AttributeId?> Attributes = new Dictionary<Skills.SkillType, AttributeId?>();
        private static readonly Dictionary<Skills.SkillType, bool> XpWanted          = new Dictionary<Skills.SkillType, bool>();
        /// <summary>
        /// The ZNet instance current at the most recent Assign or ToggleXp. Validate compares it
        /// with ZNet.instance, so a draft made under one connection is dropped under another.
        /// </summary>
        private static ZNet _session;

        public static IReadOnlyDictionary<Skills.SkillType, AttributeId?> PendingAttributes => Attributes;
        public static IReadOnlyDictionary<Skills.SkillType, bool>          PendingXp         => XpWanted;

        /// <summary>
        /// All four conditions must hold: the mod setting, debug mode, a console instance, and
        /// cheats enabled on it. The null check comes first, so IsCheatsEnabled is never called on
        /// a missing console.
        /// </summary>
        public static bool IsAvailable =>
            ModConfig.AdminEditEnabled && Player.m_debugMode && Console.instance != null
            && Console.instance.IsCheatsEnabled();

        /// <summary>
        /// Drops unsent changes when the conditions that allowed them stop holding — a
        /// disconnect, leaving debug mode, or `nocheats`.
        /// </summary>
        public static void Validate()
        {
            // An empty draft is left alone, so Discard runs only when there is something to drop.
            if (ChangeCount > 0 && (!IsAvailable || _session != ZNet.instance))
            {
                Discard();
            }
        }

        public static AttributeId? GetCurrentAttribute(Skills.SkillType type)
        {
            // Turns the out-parameter lookup into a nullable result, so a skill without an
            // attribute yields null.
            return AttributeMappingService.TryGetAttributeFor(type, out AttributeId attribute) ? attribute : (AttributeId?)null;
        }

        public static AttributeId? GetEffectiveAttribute(Skills.SkillType type)
        {
            // A pending null wins over the live attribute, so a skill being taken off its stat
            // reads as having none.
            return Attributes.TryGetValue(type, out AttributeId? pending) ? pending : GetCurrentAttribute(type);
        }

        public static bool IsAttributeChanged(Skills.SkillType type) => Attributes.ContainsKey(type);

        /// <summary>
        /// <para>Records a change, or cancels it when <paramref name="target"/> is the attribute
        /// the skill already has. Assigning a skill to a stat also clears its pending XP
        /// change: a skill feeding a packed stat has no XP switch of its own.</para>
        ///
        /// <para>Going the other way does not clear this skill's pending XP.</para>
        /// </summary>
        public static void Assign(Skills.SkillType type, AttributeId? target)
        {
            _session = ZNet.instance;

            // Nullable comparison treats null as equal to null, so assigning "no attribute" to a
            // skill that already has none also cancels. For example, a skill on A dragged to B and
            // then back to A leaves no entry.
            if (target == GetCurrentAttribute(type))
            {
                Attributes.Remove(type);
            }
            else
            {
                Attributes[type] = target;
            }

            if (target != null)
            {
                XpWanted.Remove(type);
            }
        }

        /// <summary>
        /// The pending XP switch if there is one, otherwise whether the skill currently grants
        /// level XP.
        /// </summary>
        public static bool GetEffectiveXp(Skills.SkillType type)
        {
            return XpWanted.TryGetValue(type, out bool pending) ? pending : AttributeMappingService.GrantsLevelXp(type);
        }

        public static bool IsXpChanged(Skills.SkillType type) => XpWanted.ContainsKey(type);

        /// <summary>
        /// Flips the switch, or cancels the change when the flip would return to the current
        /// value.
        /// </summary>
        public static void ToggleXp(Skills.SkillType type)
        {
            _session = ZNet.instance;

            // The flip starts from the effective value, so a second toggle undoes the first. With
            // live true and nothing pending, wanted is false and is stored; the next toggle
            // computes true, which matches live, and the entry is removed.
            bool wanted = !GetEffectiveXp(type);
            if (wanted == AttributeMappingService.GrantsLevelXp(type))
            {
                XpWanted.Remove(type);
                return;
            }

            XpWanted[type] = wanted;
        }

        public static void Discard()
        {
            Attributes.Clear();
            XpWanted.Clear();
        }

        /// <summary>
        /// Both dictionaries together, so a draft can be put back with <see cref="Restore"/>.
        /// </summary>
        public static Copy Snapshot() => new Copy(Attributes, XpWanted);

        public static void Restore(Copy copy)
        {
            // Clearing first means keys missing from the copy do not survive the restore. The
            // copy's dictionaries are only read, so the same Copy can be restored again.
            Discard();

            foreach (KeyValuePair<Skills.SkillType, AttributeId?> pair in copy.Attributes)
            {
                Attributes[pair.Key] = pair.Value;
            }

            foreach (KeyValuePair<Skills.SkillType, bool> pair in copy.Xp)
            {
                XpWanted[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Attribute changes are listed before XP changes, each group in dictionary enumeration
        /// order. The attribute format string receives the skill name, the current label and the
        /// pending label as arguments 0, 1 and 2.
        /// </summary>
        public static List<string> Describe()
        {
            List<string> lines = new List<string>();
            Localization localization = Localization.instance;

            foreach (KeyValuePair<Skills.SkillType, AttributeId?> pair in Attributes)
            {
                lines.Add(string.Format(localization.Localize("$m2_sr_admin_change_attribute"),
                    AttributeMappingService.GetDisplayName(pair.Key),
                    AttributeLabel(GetCurrentAttribute(pair.Key)),
                    AttributeLabel(pair.Value)));
            }

            foreach (KeyValuePair<Skills.SkillType, bool> pair in XpWanted)
            {
                string key = pair.Value ? "$m2_sr_admin_change_xp_on" : "$m2_sr_admin_change_xp_off";
                lines.Add(string.Format(localization.Localize(key), AttributeMappingService.GetDisplayName(pair.Key)));
            }

            return lines;
        }

        /// <summary>
        /// The constructor copies both dictionaries, so later edits to the draft do not alter a
        /// snapshot already taken.
        /// </summary>
        public sealed class Copy
        {
            internal readonly Dictionary<Skills.SkillType, AttributeId?> Attributes;
            internal readonly Dictionary<Skills.SkillType, bool> Xp;

            internal Copy(Dictionary<Skills.SkillType, AttributeId?> attributes, Dictionary<Skills.SkillType, bool> xp)
            {
                Attributes = new Dictionary<Skills.SkillType, AttributeId?>(attributes);
                Xp = new Dictionary<Skills.SkillType, bool>(xp);
            }
        }

        /// <summary>
        /// Null renders as the localized "none" label, which is also how a skill being taken off
        /// its attribute appears in Describe.
        /// </summary>
        public static string AttributeLabel(AttributeId? attribute)
        {
            return attribute != null ? AttributeRegistry.GetDisplayName(attribute.Value) : Localization.instance.Localize("$m2_sr_admin_none");
        }

        /// <summary>
        /// Counts entries, not skills. Assigning a skill to null keeps its pending XP entry, so one
        /// skill can count twice.
        /// </summary>
        public static int ChangeCount => Attributes.Count + XpWanted.Count;
    }
}
