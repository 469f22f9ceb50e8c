/*
 * Turns a victim's max health into kill XP and scales that result for bosses. Both formulas read
 * their multipliers from ModConfig and clamp the result at zero.
 */
using SkillsReworked.Bootstrap;
using UnityEngine;

namespace SkillsReworked.Systems.Rewards;

/// <summary>
/// Pure XP formulas for monster kills and encounter-boss victories, kept
/// free of engine state so both paths share one tuning surface.
/// </summary>
internal static class KillXpCalculator
{
    /// <summary>
    /// Ordinary-monster formula: 10% of the victim's max health,
    /// scaled by the configured multiplier, plus a small flat bonus.
    /// </summary>
    public static float CalculateRawXp(float victimMaxHealth)
    {
        // Zero or negative health pays nothing, not even the flat bonus.
        if (victimMaxHealth <= 0f)
            return 0f;

        // Example: 200 max health with a multiplier of 1 gives 20 + 5 = 25. The flat 5 is not
        // scaled by the multiplier.
        float baseXp = victimMaxHealth * 0.1f;
        return Mathf.Max(0f, baseXp * ModConfig.XpMultiplier + 5f);
    }

    /// <summary>
    /// Encounter bosses pay the configured boss multiplier, which stacks on
    /// top of the global multiplier. Kept separate from the formula above so
    /// tuning one path cannot silently move the other.
    /// </summary>
    public static float ApplyBossMultiplier(float xp) =>
        Mathf.Max(0f, xp * ModConfig.BossXpMultiplier);
}
