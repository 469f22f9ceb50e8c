/*
 * Looks up the Level skill by SkillsReworkedPlugin.LevelSkillType. Each Player or Skills overload
 * steps down to the next, returning null or 0 when its input is null. Level reads are floored to
 * whole numbers, and the current-level fraction is passed through to LevelXpCalculator.
 */
using SkillsReworked.Bootstrap;
using UnityEngine;

namespace SkillsReworked.Systems.Progression;

/// <summary>
/// Resolves the custom "Level" skill on a player's Skills. The identifier
/// comes from SkillsReworkedPlugin.LevelSkillType.
/// </summary>
public static class LevelSkillService
{
    public static Skills.Skill GetSkill(Player player)
    {
        if (player == null)
            return null;

        return GetSkill(player.GetSkills());
    }

    public static Skills.Skill GetSkill(Skills skills)
    {
        if (skills == null)
            return null;

        // Every overload ends here, so the lookup rule lives in one place.
        return skills.GetSkill(SkillsReworkedPlugin.LevelSkillType);
    }

    public static int GetLevel(Player player) => GetLevel(player?.GetSkills());

    public static int GetLevel(Skills skills)
    {
        Skills.Skill levelSkill = GetSkill(skills);
        // The level is floored, so 7.9 reads as 7, and a missing skill reads as 0.
        return levelSkill == null ? 0 : Mathf.FloorToInt(levelSkill.m_level);
    }

    /// <summary>
    /// Fraction of progress through the player's current level, 0..1.
    /// </summary>
    public static float GetCurrentLevelFraction(Player player) => GetCurrentLevelFraction(GetSkill(player));

    /// <summary>Overload for callers that already resolved the player's Skills.</summary>
    public static float GetCurrentLevelFraction(Skills skills) => GetCurrentLevelFraction(GetSkill(skills));

    /// <summary>Overload for callers that already resolved the player's Level skill.</summary>
    public static float GetCurrentLevelFraction(Skills.Skill levelSkill) => LevelXpCalculator.GetCurrentLevelFraction(levelSkill);
}
