using System.Collections.Generic;
using SkillsReworked.Bootstrap;
using SkillsReworked.Integration.SkillManager;
using SkillsReworked.Systems.Migration;
using UnityEngine;

namespace SkillsReworked.Systems.Attributes
{
    /// <summary>
    /// Keeps the attribute skills and every skill mapped to an attribute on
    /// the same level.
    /// </summary>
    public static class AttributeApplyService
    {
        // Reused between calls.
        private static readonly HashSet<Skills.SkillType> Seen = new();

        // Level per attribute index, captured on every apply.
        private static readonly int[] Levels = new int[AttributeRegistry.All.Length];

        public static void ApplyToLocalPlayer() => Apply(Player.m_localPlayer);

        /// <summary>
        /// Packs attribute levels into one number in base 101, so each level from 0 to 100 keeps
        /// its own digit.
        /// </summary>
        public static long GetAttributeSignature(Skills skills)
        {
            long signature = 0;
            foreach (var attribute in AttributeRegistry.All)
                signature = signature * 101 + AttributePointService.GetAttributeLevel(skills, attribute);
            return signature;
        }

        public static void Apply(Player player)
        {
            // Only the local player's skills are written.
            if (player == null || player != Player.m_localPlayer) return;

            Skills skills = player.GetSkills();
            if (skills == null) return;

            SkillManagerIntegration.TryInjectCustomSkillDefs(skills);
            AttributeMappingService.BuildRegisteredSkills(skills);
            SkillNameLocalization.Refresh();
            AttributeRegistry.RefreshPresentation(skills);

            // Nothing is reapplied while the migration gate is open.
            if (MigrationService.IsPending) return;

            foreach (var attribute in AttributeRegistry.All)
            {
                Skills.Skill skill = skills.GetSkill(AttributeRegistry.GetSkillType(attribute));
                // An inactive attribute is forced to 0, and so are all skills mapped to it.
                int level = AttributeMappingService.IsActive(attribute)
                    ? UnityEngine.Mathf.Clamp(UnityEngine.Mathf.FloorToInt(skill.m_level), 0, 100)
                    : 0;

                skill.m_level = level;
                skill.m_accumulator = 0f;
                Levels[(int)attribute] = level;
            }

            // Skill definitions first, then the skill data; each skill type is
            // written once.
            Seen.Clear();
            // The copy allows the list to change while skills are fetched inside the loop.
            Skills.SkillDef[] defs = skills.m_skills?.ToArray();
            if (defs != null)
            {
                foreach (Skills.SkillDef def in defs)
                {
                    if (def != null && Seen.Add(def.m_skill) && AttributeMappingService.IsManagedSkill(def.m_skill))
                        Write(skills.GetSkill(def.m_skill), def.m_skill);
                }
            }

            foreach (KeyValuePair<Skills.SkillType, Skills.Skill> entry in skills.m_skillData)
            {
                if (Seen.Add(entry.Key) && AttributeMappingService.IsManagedSkill(entry.Key))
                    Write(entry.Value, entry.Key);
            }
        }

        /// <summary>
        /// Copies the attribute level onto a skill mapped to an attribute.
        /// </summary>
        private static void Write(Skills.Skill skill, Skills.SkillType skillType)
        {
            if (skill == null || !AttributeMappingService.TryGetAttributeFor(skillType, out var attribute))
                return;

            // Relies on Levels having been filled in the same Apply call above.
            skill.m_level = Levels[(int)attribute];
            skill.m_accumulator = 0f;
        }
    }
}
