using SkillsReworked.Bootstrap;
using UnityEngine;

namespace SkillsReworked.Systems.Progression
{
    public static class LevelSkillService
    {
        public static Skills.Skill GetSkill(Player player)
        {
            if (player == null) return null;
            return GetSkill(player.GetSkills());
        }

        /// <summary>
        /// The overall level is stored as a custom skill of the plugin's skill type.
        /// </summary>
        public static Skills.Skill GetSkill(Skills skills)
        {
            if (skills == null) return null;
            return skills.GetSkill(SkillsReworkedPlugin.LevelSkillType);
        }

        public static int GetLevel(Player player)
        {
            return GetLevel(player?.GetSkills());
        }

        public static int GetLevel(Skills skills)
        {
            Skills.Skill levelSkill = GetSkill(skills);
            // Partial levels are floored; a missing skill reads as level 0.
            return levelSkill == null ? 0 : Mathf.FloorToInt(levelSkill.m_level);
        }

        public static float GetCurrentLevelFraction(Player player)
        {
            return GetCurrentLevelFraction(GetSkill(player));
        }

        public static float GetCurrentLevelFraction(Skills skills)
        {
            return GetCurrentLevelFraction(GetSkill(skills));
        }

        public static float GetCurrentLevelFraction(Skills.Skill levelSkill)
        {
            return LevelXpCalculator.GetCurrentLevelFraction(levelSkill);
        }
    }
}
