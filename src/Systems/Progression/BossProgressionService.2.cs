using SkillsReworked.Bootstrap;
using UnityEngine;

namespace SkillsReworked.Systems.Progression
{
    public static class BossProgressionService
    {
        public static readonly string[] DefeatKeys =
        {
            "defeated_eikthyr",
            "defeated_gdking",
            "defeated_bonemass",
            "defeated_dragon",
            "defeated_goblinking",
            "defeated_queen",
            "defeated_fader"
        };

        public static bool HasDefeated(Player player, string defeatKey)
        {
            if (player == null || string.IsNullOrEmpty(defeatKey)) return false;

            // In global mode a defeat counts for everyone in the world; otherwise only keys this
            // player owns count.
            if (ModConfig.UseGlobalBossKeys)
            {
                return ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(defeatKey);
            }

            return player.HaveUniqueKey(defeatKey);
        }

        /// <summary>
        /// Counts only the keys listed in DefeatKeys; other defeat keys are ignored.
        /// </summary>
        public static int GetDefeatedCount(Player player)
        {
            if (player == null) return 0;

            int count = 0;
            foreach (var key in DefeatKeys)
            {
                if (HasDefeated(player, key)) count++;
            }

            return count;
        }
    }
}
