/*
 * Turns a character's existing skills or boss kills into a starting level, using one of three
 * methods. GetTrainedSkills supplies the skill-based methods and also tells MigrationService
 * whether there is anything to convert. Only the averaged-XP method carries a remainder of XP
 * toward the next level. The other two give whole levels capped at 100.
 */
namespace SkillsReworked.Systems.Migration;

using System.Collections.Generic;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Progression;
using UnityEngine;

/// <summary>
/// Derives the starting SkillsReworked level for a character migrating onto the
/// attribute system, using one of several conversion methods.
/// </summary>
public static class MigrationCalculator
{
    /// <summary>
    /// Level is the whole starting level. Remainder is the XP already banked toward the level after
    /// it, in the same units as GetRequirementForLevel.
    /// </summary>
    public struct Result
    {
        public int Level;
        public float Remainder;
    }

    /// <summary>Computes the conversion a method yields for a legacy character.</summary>
    public static Result Compute(Player player, MigrationMode mode)
    {
        switch (mode)
        {
            case MigrationMode.HighestSkill:
                return new Result { Level = GetHighestSkillLevel(player) };
            case MigrationMode.BossProgress:
                return new Result { Level = GetBossProgressLevel(player) };
            // Every mode other than the two named ones, including PlayerChoice, uses the
            // averaged-XP method.
            default:
                return GetSkillXpLevel(player);
        }
    }

    /// <summary>Managed skills the character holds at level 1 or above.</summary>
    public static List<Skills.Skill> GetTrainedSkills(Player player)
    {
        List<Skills.Skill> trained = new();
        Skills skills = player != null ? player.GetSkills() : null;
        if (skills == null)
        {
            return trained;
        }

        foreach (KeyValuePair<Skills.SkillType, Skills.Skill> entry in skills.m_skillData)
        {
            // A skill counts only at level 1 or higher and only when the attribute mapping manages
            // its type.
            if (entry.Value != null
                && entry.Value.m_level >= 1f
                && AttributeMappingService.IsManagedSkill(entry.Key))
            {
                trained.Add(entry.Value);
            }
        }

        return trained;
    }

    /// <summary>The level of the character's strongest trained skill, capped at 100.</summary>
    private static int GetHighestSkillLevel(Player player)
    {
        int highest = 0;
        foreach (Skills.Skill skill in GetTrainedSkills(player))
        {
            highest = Mathf.Max(highest, Mathf.FloorToInt(skill.m_level));
        }

        return Mathf.Min(highest, 100);
    }

    /// <summary>The mean total XP across trained skills, poured into the
    /// SkillsReworked level curve with the remainder carried over.</summary>
    private static Result GetSkillXpLevel(Player player)
    {
        List<Skills.Skill> trained = GetTrainedSkills(player);
        if (trained.Count == 0)
        {
            // With no trained skills the result is level 0 with no remainder.
            return default;
        }

        double sum = 0;
        foreach (Skills.Skill skill in trained)
        {
            sum += GetTotalXp(skill);
        }

        // Example: two skills totalling 10 and 4 XP average to 7. Level 0 costs 1, leaving 6.
        // Level 1 costs about 1.914, leaving 4.086. Level 2 costs about 3.098, leaving 0.988.
        // Level 3 needs 4.5, so the result is level 3 with a remainder of about 0.99.
        double xp = sum / trained.Count;
        int level = 0;
        while (level < 100)
        {
            float required = LevelXpCalculator.GetRequirementForLevel(level);
            // The small tolerance lets XP that lands exactly on a requirement, give or take float
            // rounding, still reach the next level.
            if (xp + 0.0001f < required)
            {
                break;
            }

            xp -= required;
            level++;
        }

        return new Result
        {
            Level = level,
            Remainder = level < 100 ? Mathf.Max(0f, (float)xp) : 0f,
        };
    }

    private static double GetTotalXp(Skills.Skill skill)
    {
        // Each skill's XP is measured on this level curve. A skill at level 2 with accumulator 1
        // totals 1 + 1.914 + 1 = 3.914, and the accumulator is limited to what the current level
        // requires.
        int targetLevel = Mathf.FloorToInt(skill.m_level);
        double xp = 0;
        for (int i = 0; i < targetLevel; i++)
        {
            xp += LevelXpCalculator.GetRequirementForLevel(i);
        }

        return xp + Mathf.Clamp(skill.m_accumulator, 0f, LevelXpCalculator.GetRequirementForLevel(targetLevel));
    }

    /// <summary>The optimal level of the highest biome tier whose boss the player
    /// or the world has defeated.</summary>
    private static int GetBossProgressLevel(Player player)
    {
        // This array runs parallel to the boss keys by index, one tier per boss. The Deep North
        // has no entry, so only the first seven keys can count.
        int[] tierCaps =
        {
            ModConfig.MeadowsOptimalLevel,
            ModConfig.BlackForestOptimalLevel,
            ModConfig.SwampOptimalLevel,
            ModConfig.MountainOptimalLevel,
            ModConfig.PlainsOptimalLevel,
            ModConfig.MistlandsOptimalLevel,
            ModConfig.AshlandsOptimalLevel,
        };

        int highest = 0;
        string[] bosses = BossProgressionService.DefeatKeys;
        for (int i = 0; i < bosses.Length && i < tierCaps.Length; i++)
        {
            // A boss counts if either this character holds the key or the world has it as a global
            // key.
            bool killed = player != null && player.HaveUniqueKey(bosses[i])
                          || ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(bosses[i]);
            if (killed)
            {
                // The last defeated entry in order wins, not the largest value. This makes a
                // difference only if the configured tier levels do not rise with the tiers.
                highest = tierCaps[i];
            }
        }

        return Mathf.Clamp(highest, 0, 100);
    }
}
