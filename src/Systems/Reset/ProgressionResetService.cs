using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Progression;

namespace SkillsReworked.Systems.Reset;

/// <summary>
/// Resets progression for Prestige and Rebirth. The prestige rank is never touched here.
/// </summary>
public static class ProgressionResetService
{
    public static void ResetLevelSkill(Skills skills) => LevelProgressionService.Reset(skills);

    /// <summary>Sets every attribute skill to level 0, then re-applies the attributes to the skills they own.</summary>
    public static void ResetAttributes(Player player)
    {
        Skills skills = player != null ? player.GetSkills() : null;
        if (skills == null) return;

        foreach (AttributeId attribute in AttributeRegistry.All)
        {
            Skills.Skill skill = skills.GetSkill(AttributeRegistry.GetSkillType(attribute));
            if (skill == null) continue;
            skill.m_level = 0f;
            skill.m_accumulator = 0f;
        }

        AttributeApplyService.Apply(player);
    }
}
