using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn;
using SkillsReworked.Bootstrap;

namespace SkillsReworked.Systems.Progression
{
    /// <summary>
    /// Sorts skills into active and passive groups from comma-separated config lists, caching the
    /// parsed sets until invalidated.
    /// </summary>
    public static class SkillCategoryService
    {
        private static HashSet<Skills.SkillType> _activeCache;
        private static HashSet<Skills.SkillType> _passiveXpCache;
        private static Dictionary<string, Skills.SkillType> _nameLookupMap;

        /// <summary>
        ///     Clears the cached sets so the next call to IsActiveSkill / IsPassiveXpSkill
        ///     re-reads the config values.
        /// </summary>
        public static void InvalidateCache()
        {
            _activeCache     = null;
            _passiveXpCache  = null;
        }

        /// <summary>
        ///     Builds a display-name → SkillType lookup from the game's own skill list.
        ///     Covers vanilla skills and mod-added skills that register in Skills.m_skills.
        /// </summary>
        public static void BuildNameLookup(Skills skillsInstance)
        {
            // Built only once; later calls leave the map as it is even if more skills register
            // afterwards.
            if (_nameLookupMap != null || skillsInstance?.m_skills == null) return;

            _nameLookupMap = new Dictionary<string, Skills.SkillType>(StringComparer.OrdinalIgnoreCase);

            foreach (var def in skillsInstance.m_skills)
            {
                var skillType = def.m_skill;

                // Value 999 is skipped here and in IsActiveSkill, so it never appears in either
                // group.
                if (skillType == Skills.SkillType.None || (int)skillType == 999)
                    continue;

                _nameLookupMap[skillType.ToString()] = skillType; // enum name

                var locKey   = "$skill_" + skillType.ToString().ToLower();
                var localized = Localization.instance?.Localize(locKey);
                // A result still starting with "$" means the key had no translation, so it is not
                // added as a display name.
                if (!string.IsNullOrWhiteSpace(localized) && !localized.StartsWith("$"))
                    _nameLookupMap[localized] = skillType;
            }

            // Only the active set is reset here; a passive set parsed before the map existed keeps
            // any names it could not resolve then.
            _activeCache = null; // force re-evaluation now that the map is populated
        }

        public static bool IsActiveSkill(Skills.SkillType skillType)
        {
            // The level skill counts as neither active nor passive.
            if (skillType == SkillsReworkedPlugin.LevelSkillType)
                return false;

            if (skillType == Skills.SkillType.None || (int)skillType == 999)
                return false;

            if (GetActiveSet().Contains(skillType))
                return true;

            // Not explicitly listed — default any enum-defined skill to passive.
            // Fall back to config only for skills the enum doesn't know (e.g. mod skills).
            if (Enum.IsDefined(typeof(Skills.SkillType), skillType))
                return false;

            // Reached only for values outside the enum, such as skills added by other mods and not
            // listed in config.
            return ModConfig.UnknownSkillsDefaultActive;
        }

        public static bool IsPassiveXpSkill(Skills.SkillType skillType)
        {
            return GetPassiveXpSet().Contains(skillType);
        }

        private static HashSet<Skills.SkillType> GetActiveSet()
        {
            if (_activeCache != null)
                return _activeCache;

            _activeCache = new HashSet<Skills.SkillType>();

            var names = ModConfig.ActiveSkillNames;
            if (string.IsNullOrWhiteSpace(names))
                return _activeCache;

            foreach (var raw in names.Split(','))
            {
                var name = raw.Trim();

                if (string.IsNullOrEmpty(name))
                    continue;

                var parsed = TryResolveSkillName(name);
                if (parsed.HasValue)
                    _activeCache.Add(parsed.Value);
                else
                    Jotunn.Logger.LogWarning($"[SkillCategoryService] Could not resolve skill name: '{name}'");
            }

            return _activeCache;
        }

        private static HashSet<Skills.SkillType> GetPassiveXpSet()
        {
            if (_passiveXpCache != null)
                return _passiveXpCache;

            _passiveXpCache = new HashSet<Skills.SkillType>();

            var names = ModConfig.PassiveXpSkillNames;
            if (string.IsNullOrWhiteSpace(names))
                return _passiveXpCache;

            foreach (var raw in names.Split(','))
            {
                var name = raw.Trim();

                if (string.IsNullOrEmpty(name))
                    continue;

                var parsed = TryResolveSkillName(name);
                if (parsed.HasValue)
                    _passiveXpCache.Add(parsed.Value);
            }

            return _passiveXpCache;
        }

        /// <summary>
        ///     Resolves a skill string from config to a SkillType.
        ///     Tries in order:
        ///       1. Exact enum name match     — e.g. "Swords", "Unarmed"
        ///       2. Integer ID                — e.g. "102"
        ///       3. Localized display name from Skills.m_skills — e.g. "Two-Handed Weapons",
        ///          or a skill registered by another mod
        /// </summary>
        private static Skills.SkillType? TryResolveSkillName(string name)
        {
            // Case-insensitive. Enum.TryParse also accepts numeric strings, so an ID may resolve
            // here before the integer check.
            if (Enum.TryParse(name, true, out Skills.SkillType enumResult))
                return enumResult;

            // Any integer is accepted, even one that matches no registered skill.
            if (int.TryParse(name, out var numericResult))
                return (Skills.SkillType)numericResult;

            if (_nameLookupMap != null && _nameLookupMap.TryGetValue(name, out var lookedUp))
                return lookedUp;

            return null;
        }
    }
}
