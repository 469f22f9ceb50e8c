using SkillsReworked.Bootstrap;
using UnityEngine;

namespace SkillsReworked.Systems.Rewards
{
    // Holds the mod's kill-XP math.
    internal static class KillXpCalculator
    {
        // Baseline XP per kill is mob_max_hp * 0.1, scaled by the configured multiplier,
        // plus a flat 5 XP.
        public static float CalculateRawXp(float victimMaxHealth)
        {
            if (victimMaxHealth <= 0f) return 0f;

            float baseXp = victimMaxHealth * 0.10f;
            float multiplier = ModConfig.XpMultiplier;

            // A negative multiplier can push the result below zero, so it is floored at 0.
            return Mathf.Max(0f, baseXp * multiplier + 5f);
        }

        public static float ApplyBossMultiplier(float xp)
        {
            return Mathf.Max(0f, xp * ModConfig.BossXpMultiplier);
        }
    }
}
