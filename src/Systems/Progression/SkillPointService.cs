/*
 * Computes a player's skill points from config and progression data. The total is the base points
 * plus the level times the per-level points. When prestige is enabled, each prestige rank adds a
 * bonus to the per-level points. Available points are the total minus the stored spent count, and
 * spending raises that stored count after checking availability.
 */
using SkillsReworked.Bootstrap;
using SkillsReworked.Persistence;
using UnityEngine;

namespace SkillsReworked.Systems.Progression
{
    public static class SkillPointService
    {
        private static int BasePoints => ModConfig.BasePoints;
        private static int PointsPerLevel => ModConfig.PointsPerLevel;

        public static int GetTotalPoints(Player player)
        {
            if (player == null)
                return 0;

            var level = Mathf.Max(0, LevelSkillService.GetLevel(player));
            var points = BasePoints;
            var ptsPerLevel = PointsPerLevel;

            var prestigeRank = ModConfig.PrestigeEnabled ? PlayerProgressionStore.GetPrestigeRank(player) : 0;
            var prestigeBonus = ModConfig.PrestigePointsPerRank;
            // For example, base 5, 2 per level, prestige rank 3 with 1 per rank, and level 10 give
            // 5 + 10 × 5 = 55.
            var prestiegePointBonus = Mathf.Max(0, ptsPerLevel + prestigeRank * prestigeBonus);
            var total = points + level * prestiegePointBonus;
            
            return Mathf.Max(0, total);
        }

        public static int GetAvailablePoints(Player player)
        {
            var total = GetTotalPoints(player);
            var spent = PlayerProgressionStore.GetSpentSkillPoints(player);
            // If spent exceeds the total, for instance after the config is lowered, the result is
            // 0 and never negative.
            return Mathf.Max(0, total - spent);
        }

        public static bool TrySpendPoints(Player player, int amount)
        {
            if (player == null)
                return false;

            // A zero or negative amount counts as success and changes nothing.
            if (amount <= 0)
                return true;

            var available = GetAvailablePoints(player);
            if (available < amount)
                return false;

            var spent = PlayerProgressionStore.GetSpentSkillPoints(player);
            PlayerProgressionStore.SetSpentSkillPoints(player, spent + amount);
            return true;
        }
    }
}
