using SkillsReworked.Bootstrap;
using SkillsReworked.Persistence;
using SkillsReworked.Systems.Progression;

namespace SkillsReworked.Api
{
    /// <summary>
    /// Read-only entry points other mods can use; renaming the ZDO key strings breaks readers of
    /// those keys.
    /// </summary>
    public static class SkillsReworkedApi
    {
        /// <summary>Player ZDO key used for SkillsReworked level.</summary>
        public const string ZdoLevelKey = "SkillsReworked_Level";

        /// <summary>Player ZDO key used for prestige / rebirth rank.</summary>
        public const string ZdoPrestigeKey = "SkillsReworked_Prestige";

        /// <summary>
        /// Same value as GetSkillType().
        /// </summary>
        public static Skills.SkillType LevelSkillType => SkillsReworkedPlugin.LevelSkillType;

        /// <summary>Current skill level for a player.</summary>
        public static int GetLevel(Player player)
        {
            // A null player, skills object or skill yields level 0.
            Skills.Skill skill = player?.GetSkills()?.GetSkill(SkillsReworkedPlugin.LevelSkillType);
            // Fractional levels are floored, so 12.9 reports 12.
            return UnityEngine.Mathf.FloorToInt(skill?.m_level ?? 0);
        }

        public static Skills.SkillType GetSkillType() => SkillsReworkedPlugin.LevelSkillType;

        /// <summary>Current prestige rank for a player.</summary>
        public static int GetPrestigeLevel(Player player) =>
            PlayerProgressionStore.GetPrestigeRank(player);

        /// <summary>Number of bosses a player has defeated.</summary>
        public static int GetDefeatedBossCount(Player player) =>
            BossProgressionService.GetDefeatedCount(player);

        /// <summary>Whether a player has a boss-defeat key on record.</summary>
        public static bool HasDefeatedBoss(Player player, string defeatKey) =>
            BossProgressionService.HasDefeated(player, defeatKey);
    }
}
