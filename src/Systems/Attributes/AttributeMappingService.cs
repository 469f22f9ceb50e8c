using System;
using System.Collections.Generic;
using SkillsReworked.Bootstrap;
using UnityEngine;

namespace SkillsReworked.Systems.Attributes
{
    /// <summary>
    /// The single authority on which skills belong to which attribute slot.
    /// Reads the per-attribute skill config lists and answers questions; every consumer goes
    /// through this, so they cannot disagree about where a skill lives.
    ///
    /// List syntax is compact: each skill is <c>skill name (skill id)</c>, comma separated — e.g.
    /// <c>Axes (0), Secret Technique (666)</c>. An entry may still be a bare name or a bare id.
    /// </summary>
    public static class AttributeMappingService
    {
        /// <summary>Mapping from skill type to attribute slot. Built on first use.</summary>
        private static Dictionary<Skills.SkillType, AttributeId> _mapping;

        /// <summary>Lazily resolved from ModConfig.LevelXpSkillNames.</summary>
        private static HashSet<Skills.SkillType> _levelXpSkills;

        /// <summary>Every assignable skill type present in the running game's skill list, mapped or not.
        /// Name lookup uses this so modded skills, which have no enum member, can resolve.</summary>
        private static HashSet<Skills.SkillType> _registeredSkills;

        /// <summary>Per attribute, whether its config list names at least one real skill.</summary>
        private static readonly bool[] Active = new bool[AttributeRegistry.All.Length];

        /// <summary>First listed skill per attribute, for display only.</summary>
        private static readonly Skills.SkillType[] FirstSkill = new Skills.SkillType[AttributeRegistry.All.Length];

        /// <summary>Every assignable skill present in the running game, in registration order.
        /// The picker surface reads this via <see cref="AssignableSkills" />.</summary>
        private static readonly List<Skills.SkillType> RegisteredOrder = new List<Skills.SkillType>();

        /// <summary>
        /// Entries that could not be resolved to a skill once the skills were registered,
        /// recorded as they are met so the report never has to re-run the mapping pass.
        /// </summary>
        private static readonly List<UnresolvedEntry> Unresolved = new List<UnresolvedEntry>();

        /// <summary>A config entry that did not resolve, with the setting it came from.</summary>
        public struct UnresolvedEntry
        {
            public string Setting;
            public string Text;
        }

        /// <summary>
        /// Clears all cached lookups so the next access re-reads the config lists. Called whenever
        /// the config is reloaded / re-synced so a changed list takes effect without a restart.
        /// </summary>
        public static void InvalidateCache()
        {
            // Dropping the mapping is enough for the next read: GetMapping clears Active and
            // FirstSkill itself before refilling them, so they need no reset here.
            _mapping = null;
            _levelXpSkills = null;
            // Unresolved entries are recorded during the mapping and Level XP passes, so they must
            // be cleared together with those caches or a reload would report every bad entry
            // twice.
            Unresolved.Clear();
        }

        /// <summary>
        /// Records the skill types present in the running game's skill list, so name lookup can
        /// resolve modded skills rather than only vanilla's enum members. Later calls are ignored
        /// once the set has been built.
        /// </summary>
        public static void BuildRegisteredSkills(Skills skillsInstance)
        {
            // A null skill list leaves the set unbuilt, so a later call with a populated instance
            // can still build it.
            if (_registeredSkills != null || skillsInstance?.m_skills == null)
            {
                return;
            }

            _registeredSkills = new HashSet<Skills.SkillType>();
            foreach (var item in skillsInstance.m_skills)
            {
                // HashSet.Add guards RegisteredOrder, so a skill listed twice by the game appears
                // once in the picker while keeping its first position.
                if (item != null && CanBeAssigned(item.m_skill) && _registeredSkills.Add(item.m_skill))
                {
                    RegisteredOrder.Add(item.m_skill);
                }
            }

            // Entries that failed name lookup before registration were never recorded as
            // unresolved, and this forces them through resolution again now that modded names can
            // match.
            InvalidateCache(); // names may now resolve that did not before the skills were read
        }

        // --- consumer API ---

        /// <summary>True when the skill belongs to one of the attribute slots.</summary>
        public static bool IsManagedSkill(Skills.SkillType skillType)
        {
            return GetMapping().ContainsKey(skillType);
        }

        /// <summary>
        /// True when the skill is assignable but sits in no managed slot.
        /// The complement of <see cref="IsManagedSkill" /> over assignable skills.
        /// </summary>
        public static bool IsVanillaSkill(Skills.SkillType skillType)
        {
            return CanBeAssigned(skillType) && !IsManagedSkill(skillType);
        }

        /// <summary>Resolves a skill to its attribute slot; false for skills in no slot.</summary>
        public static bool TryGetAttributeFor(Skills.SkillType skillType, out AttributeId attribute)
        {
            return GetMapping().TryGetValue(skillType, out attribute);
        }

        /// <summary>
        /// The first skill listed under an attribute, for display only. False when its list
        /// names no real skill.
        /// </summary>
        public static bool TryGetFirstSkill(AttributeId attribute, out Skills.SkillType skillType)
        {
            GetMapping();
            // Type 0 can never be assigned, so it doubles as the "no skill" marker in FirstSkill.
            var any = FirstSkill[(int)attribute] != Skills.SkillType.None;
            skillType = FirstSkill[(int)attribute];
            return any;
        }

        /// <summary>
        /// True when the attribute's config list names at least one real skill.
        /// </summary>
        public static bool IsActive(AttributeId attribute)
        {
            // GetMapping refills Active on a rebuild, so it must run before Active is read or a
            // cleared cache would answer false for every slot.
            GetMapping();
            return Active[(int)attribute];
        }

        /// <summary>True when any attribute is active; gates the attribute UI surface as a whole.</summary>
        public static bool AnyActive
        {
            get
            {
                GetMapping();
                foreach (var slot in Active)
                {
                    if (slot)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>The number of active slots.</summary>
        public static int ActiveCount
        {
            get
            {
                GetMapping();
                var count = 0;
                foreach (var slot in Active)
                {
                    if (slot)
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// True when a skill type may be placed in an attribute list. Excludes type 0, type 999,
        /// the mod's Level skill and the attribute skills themselves.
        /// </summary>
        private static bool CanBeAssigned(Skills.SkillType skillType)
        {
            return skillType != Skills.SkillType.None
                   && skillType != Skills.SkillType.All
                   && skillType != SkillsReworkedPlugin.LevelSkillType
                   && !AttributeRegistry.IsAttribute(skillType);
        }

        /// <summary>
        /// True when the skill is listed in the configured Level XP skill list.
        /// </summary>
        public static bool GrantsLevelXp(Skills.SkillType skillType)
        {
            return GetLevelXpSkills().Contains(skillType);
        }

        // --- internals ---

        private static Dictionary<Skills.SkillType, AttributeId> GetMapping()
        {
            if (_mapping != null)
            {
                return _mapping;
            }

            _mapping = new Dictionary<Skills.SkillType, AttributeId>();
            // Active and FirstSkill are static arrays reused across rebuilds, so values from an
            // earlier config must be wiped before the lists are read again.
            Array.Clear(Active, 0, Active.Length);
            for (var i = 0; i < FirstSkill.Length; i++)
            {
                FirstSkill[i] = Skills.SkillType.None;
            }

            foreach (var attribute in AttributeRegistry.All)
            {
                // Lists are read in AttributeRegistry.All order, so when a skill sits in two lists
                // the earlier attribute keeps it.
                AddList(attribute, ModConfig.GetAttributeSkills(attribute));
            }

            return _mapping;
        }

        private static void AddList(AttributeId attribute, string csv)
        {
            var settingName = $"{ModConfig.SlotLabel(attribute)} skills";

            foreach (var skillType in ResolveList(csv, settingName))
            {
                // Skills that can never sit on an attribute are rejected here.
                if (!CanBeAssigned(skillType))
                {
                    Jotunn.Logger.LogWarning(
                        $"[SkillsReworked] '{settingName}': {skillType} cannot be assigned to an attribute, ignored.");
                    continue;
                }

                // A duplicate is skipped without a warning when it repeats inside the same list,
                // and with a warning when another list already claimed it; the first claim always
                // wins.
                if (_mapping.TryGetValue(skillType, out var previous))
                {
                    if (previous != attribute)
                    {
                        Jotunn.Logger.LogWarning(
                            $"[SkillsReworked] {skillType} is listed under {ModConfig.SlotLabel(previous)} "
                            + $"and {ModConfig.SlotLabel(attribute)}; it counts for {ModConfig.SlotLabel(previous)}.");
                    }

                    continue;
                }

                _mapping[skillType] = attribute;

                // Only the first accepted skill marks the slot active and becomes its display
                // skill; rejected entries never count.
                if (!Active[(int)attribute])
                {
                    Active[(int)attribute] = true;
                    FirstSkill[(int)attribute] = skillType;
                }
            }
        }

        /// <summary>
        /// Resolves <see cref="ModConfig.LevelXpSkillNames"/> through the same machinery as the
        /// attribute lists: accepts <c>name (id)</c> entries, bare names, bare ids, or a mix.
        /// </summary>
        private static HashSet<Skills.SkillType> GetLevelXpSkills()
        {
            if (_levelXpSkills != null)
            {
                return _levelXpSkills;
            }

            // The HashSet folds duplicates; unlike the attribute lists, this list has no
            // CanBeAssigned filter, so any resolved type is kept.
            _levelXpSkills = new HashSet<Skills.SkillType>(
                ResolveList(ModConfig.LevelXpSkillNames, "Skills granting Level XP on use"));
            return _levelXpSkills;
        }

        /// <summary>
        /// The configured entries that the running game could not resolve, across all lists.
        /// </summary>
        public static IReadOnlyList<UnresolvedEntry> GetUnresolvedEntries()
        {
            // Both passes must have run for this instance of the caches, since Unresolved is only
            // filled as a side effect of them.
            GetMapping();
            GetLevelXpSkills();
            return Unresolved;
        }

        /// <summary>
        /// Parses a config csv list. Each entry is a name or a decimal skill id; unresolvable
        /// entries are skipped. Returns in file order, duplicates included — callers decide on
        /// duplicates.
        /// </summary>
        private static List<Skills.SkillType> ResolveList(string csv, string settingName)
        {
            var result = new List<Skills.SkillType>();

            foreach (var entry in SkillListText.Split(csv))
            {
                var resolved = ResolveEntry(entry);
                if (resolved.HasValue)
                {
                    result.Add(resolved.Value);
                    continue;
                }

                // Before registration an unresolved entry may just be a skill that has not been
                // registered yet, so it is only recorded and reported once the skills are known.
                if (_registeredSkills != null)
                {
                    Unresolved.Add(new UnresolvedEntry { Setting = settingName, Text = entry });
                    Jotunn.Logger.LogWarning(
                        $"[SkillsReworked] '{settingName}': could not resolve skill name '{entry}'. " +
                        "Type sr_skills in the console (F5) for the exact text of every skill.");
                }
            }

            return result;
        }

        // --- the skill picker's surface ---

        /// <summary>Every assignable skill this game registered, in game order.</summary>
        public static IEnumerable<Skills.SkillType> AssignableSkills => RegisteredOrder;

        /// <summary>
        /// Resolves one config entry: an explicit <c>(id)</c>, then a registered skill whose
        /// name hash matches, then a vanilla enum name (case-insensitive), then a bare number.
        /// Null when nothing matches.
        /// </summary>
        public static Skills.SkillType? ResolveEntry(string entry)
        {
            var trimmed = entry?.Trim();
            if (string.IsNullOrEmpty(trimmed))
            {
                return null;
            }

            // An explicit "(id)" wins over the text before it, so a renamed display name never
            // changes which skill an entry means.
            if (SkillListText.TryParseExplicitId(trimmed, out var id))
            {
                return (Skills.SkillType)id;
            }

            if (_registeredSkills != null)
            {
                // Registered-skill hash matching runs before the enum parse, so a modded skill
                // whose name happens to equal a vanilla enum name resolves to the registered hash
                // type first.
                foreach (var candidate in SkillListText.HashCandidates(trimmed.GetStableHashCode()))
                {
                    var skillType = (Skills.SkillType)candidate;
                    if (_registeredSkills.Contains(skillType))
                    {
                        return skillType;
                    }
                }
            }

            if (Enum.TryParse<Skills.SkillType>(trimmed, true, out var parsed))
            {
                return parsed;
            }

            // A bare number is accepted as it stands, without checking it is a registered or
            // assignable type; AddList applies CanBeAssigned afterwards.
            return int.TryParse(trimmed, out var number) ? (Skills.SkillType)number : (Skills.SkillType?)null;
        }

        /// <summary>
        /// True for a skill the game's enum has no member for, i.e. one added by a mod.
        /// </summary>
        public static bool IsModdedSkill(Skills.SkillType type) =>
            !Enum.IsDefined(typeof(Skills.SkillType), type);

        /// <summary>
        /// The skill's display name: the game's localized <c>$skill_</c> string where the
        /// localizer is up, the enum text otherwise.
        /// </summary>
        public static string GetDisplayName(Skills.SkillType type)
        {
            // Before the localizer exists the enum text is used, so the same skill can print
            // differently depending on when this is called.
            if (Localization.instance == null)
            {
                return type.ToString();
            }

            return Localization.instance.Localize("$skill_" + type.ToString().ToLower());
        }

        /// <summary>
        /// The config text for a skill: bare name for vanilla, <c>name (id)</c> for
        /// modded.
        /// </summary>
        public static string GetConfigEntryText(Skills.SkillType type)
        {
            // Vanilla skills are written as their enum name, which Enum.TryParse reads back;
            // modded ones need the id because their name only resolves once the skills are
            // registered.
            return IsModdedSkill(type) ? SkillListText.Format(GetDisplayName(type), (int)type) : type.ToString();
        }
    }
}
