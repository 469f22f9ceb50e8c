/*
 * Copies each attribute's level into every mapped skill of the local player. Attribute levels are
 * clamped to 0–100 first, and inactive attributes are set to 0. Seen and Levels are static buffers
 * reused between calls, so Apply is meant to run one call at a time. While a migration is pending,
 * only registration and presentation are refreshed.
 */
namespace SkillsReworked.Systems.Attributes;

using System.Collections.Generic;
using SkillsReworked.Bootstrap;
using SkillsReworked.Integration.SkillManager;
using SkillsReworked.Systems.Migration;
using UnityEngine;

/// <summary>Publishes persistent attributes into mapped runtime skills without writing
/// a second copy of attribute progression to disk.</summary>
public static class AttributeApplyService
{
    private static readonly HashSet<Skills.SkillType> Seen = new();
    /// <summary>
    /// The array is indexed by the AttributeId value cast to int, so each id's value must fall
    /// within AttributeRegistry.All.
    /// </summary>
    private static readonly int[] Levels = new int[AttributeRegistry.All.Length];

    public static void ApplyToLocalPlayer()
    {
        Apply(Player.m_localPlayer);
    }

    /// <summary>Stable value for detecting whether any effective attribute changed.</summary>
    public static long GetAttributeSignature(Skills skills)
    {
        long signature = 0;
        foreach (AttributeId id in AttributeRegistry.All)
        {
            // This works like base-101 digits. Every level from 0 to 100 is below 101, so
            // different level sets give different values. For levels 2 and 3 the result is 2*101+3
            // = 205.
            signature = (signature * 101) + AttributePointService.GetAttributeLevel(skills, id);
        }

        return signature;
    }

    public static void Apply(Player player)
    {
        if (player == null || player != Player.m_localPlayer)
        {
            return;
        }

        Skills skills = player.GetSkills();
        if (skills == null)
        {
            return;
        }

        SkillManagerIntegration.TryInjectCustomSkillDefs(skills);
        AttributeMappingService.BuildRegisteredSkills(skills);
        SkillNameLocalization.Refresh();
        // Registration and presentation are refreshed even while migration is pending, so names
        // and displays stay current.
        AttributeRegistry.RefreshPresentation(skills);

        if (MigrationService.IsPending)
        {
            // Mapped skill levels are left untouched until the migration completes.
            return;
        }

        foreach (AttributeId id in AttributeRegistry.All)
        {
            Skills.Skill skill = skills.GetSkill(AttributeRegistry.GetSkillType(id));
            // An inactive attribute is set to 0, and so are the skills mapped to it.
            int level = AttributeMappingService.IsActive(id)
                ? Mathf.Clamp(Mathf.FloorToInt(skill.m_level), 0, AttributeRegistry.MaxLevel)
                : 0;
            skill.m_level = level;
            skill.m_accumulator = 0f;
            // Levels keeps this call's values so that Write can copy them into every mapped skill
            // below.
            Levels[(int)id] = level;
        }

        // Seen makes sure each skill type is written at most once across the two passes below.
        Seen.Clear();
        if (skills.m_skills != null)
        {
            // Registered skill definitions come first, so skills the player has not trained yet
            // also get the attribute level. Looping over a copy means the loop does not depend on
            // the list staying unchanged while it runs.
            foreach (Skills.SkillDef def in skills.m_skills.ToArray())
            {
                if (def != null && Seen.Add(def.m_skill) && AttributeMappingService.IsManagedSkill(def.m_skill))
                {
                    Write(skills.GetSkill(def.m_skill), def.m_skill);
                }
            }
        }

        // This pass covers skills that have data but no definition in the list above.
        foreach (KeyValuePair<Skills.SkillType, Skills.Skill> entry in skills.m_skillData)
        {
            if (Seen.Add(entry.Key) && AttributeMappingService.IsManagedSkill(entry.Key))
            {
                Write(entry.Value, entry.Key);
            }
        }
    }

    private static void Write(Skills.Skill skill, Skills.SkillType skillType)
    {
        // A skill with no attribute mapping is left as it was.
        if (skill == null || !AttributeMappingService.TryGetAttributeFor(skillType, out AttributeId id))
        {
            return;
        }

        skill.m_level = Levels[(int)id];
        skill.m_accumulator = 0f;
    }
}
