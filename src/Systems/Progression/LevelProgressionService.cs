/*
 * Every change to the Level skill goes through SetLevelAndAccumulator, which clamps the level to
 * 0..100 and the accumulator to at least 0, then raises OnLevelChanged. AddXp turns a factor into
 * progress and climbs through as many level requirements as that progress covers. The two loss
 * methods remove either whole levels or a fraction of one level's requirement. Requirements come
 * from LevelXpCalculator for each whole level, so the accumulator is read as progress within the
 * current floored level.
 */
using UnityEngine;

namespace SkillsReworked.Systems.Progression;

/// <summary>
/// Reads and writes the Level skill: its integer level, the progress
/// fraction through the current level, and the XP accumulator that
/// LevelXpCalculator turns into level-ups.
/// </summary>
public static class LevelProgressionService
{
    /// <summary>
    /// Raised after every write, including writes that leave the values unchanged.
    /// </summary>
    public static event System.Action OnLevelChanged;

    /// <summary>Back to level 0.</summary>
    public static void Reset(Skills skills)
    {
        Skills.Skill levelSkill = LevelSkillService.GetSkill(skills);
        if (levelSkill == null)
            return;

        SetLevelAndAccumulator(levelSkill, 0f, 0f);
    }

    /// <summary>
    /// Sets the level and XP accumulator of the Level skill.
    /// </summary>
    public static void SetLevel(Skills skills, int level, float accumulator)
    {
        Skills.Skill levelSkill = LevelSkillService.GetSkill(skills);
        if (levelSkill == null)
            return;

        SetLevelAndAccumulator(levelSkill, level, accumulator);
    }

    /// <summary>
    /// Removes levelLoss whole levels, never going below 0, and clears the
    /// accumulator. Returns false when there are no skills, no Level skill
    /// or nothing to remove.
    /// </summary>
    public static bool TryConsumeWholeLevels(Skills skills, int levelLoss)
    {
        if (skills == null || levelLoss <= 0)
            return false;

        Skills.Skill levelSkill = LevelSkillService.GetSkill(skills);
        if (levelSkill == null)
            return false;

        // The level drops by levelLoss without rounding, and progress toward the next level is
        // cleared. For example, level 5 minus 8 stops at 0.
        SetLevelAndAccumulator(levelSkill, Mathf.Max(0f, levelSkill.m_level - levelLoss), 0f);
        return true;
    }

    /// <summary>
    /// Takes a death-XP-loss style fraction, 0..1, out of the player's
    /// Level progress: the in-progress accumulator first, then the rest
    /// out of the level below.
    /// </summary>
    public static bool ApplyDeathFractionLoss(Skills skills, float fraction)
    {
        if (skills == null)
            return false;

        Skills.Skill levelSkill = LevelSkillService.GetSkill(skills);
        if (levelSkill == null)
            return false;

        // Out-of-range fractions are clamped, and a zero loss returns true without writing or
        // raising the event.
        fraction = Mathf.Clamp01(fraction);
        if (fraction <= 0f)
            return true;

        int currentLevel = Mathf.FloorToInt(levelSkill.m_level);
        float currentRequirement = LevelXpCalculator.GetRequirementForLevel(currentLevel);
        if (currentRequirement <= 0f)
            return true;

        // Example: at level 5, with a requirement of 100 and an accumulator of 30, the current
        // fraction is 0.3. A 0.2 loss leaves 0.1, so the accumulator becomes 10.
        float currentFraction = Mathf.Clamp01(levelSkill.m_accumulator / currentRequirement);

        if (currentFraction >= fraction)
        {
            // Whole loss fits inside the in-progress level's accumulator.
            float remaining = currentFraction - fraction;
            SetLevelAndAccumulator(levelSkill, levelSkill.m_level, remaining * currentRequirement);
            return true;
        }

        // Consume the in-progress accumulator fully, and eat into the
        // previous level by whatever the loss left over.
        float overflow = fraction - currentFraction;
        // Continuing the example: a 0.5 loss overflows by 0.2. If level 4 requires 80, the player
        // drops to level 4 with 0.8 × 80 = 64 in the accumulator.
        if (currentLevel > 0)
        {
            // The previous level is a whole number, so any fraction in m_level is dropped.
            int previousLevel = currentLevel - 1;
            float previousRequirement = LevelXpCalculator.GetRequirementForLevel(previousLevel);
            float keptFraction = 1f - overflow;

            // Only reached when the overflow is 1, which means a full loss with no progress in the
            // current level.
            if (keptFraction <= 0f)
            {
                // The loss stops at the start of the previous level.
                SetLevelAndAccumulator(levelSkill, previousLevel, 0f);
            }
            else
            {
                SetLevelAndAccumulator(levelSkill, previousLevel, keptFraction * previousRequirement);
            }
        }
        else
        {
            // At level 0 there is no level below, so the leftover loss only empties the
            // accumulator.
            SetLevelAndAccumulator(levelSkill, 0f, 0f);
        }

        return true;
    }

    /// <summary>
    /// Adds factor times the skill's increase step of progress and applies however many level-ups that covers.
    /// Returns the number of levels gained.
    /// </summary>
    public static int AddXp(Skills skills, float factor)
    {
        if (skills == null || factor <= 0f)
            return 0;

        Skills.Skill levelSkill = LevelSkillService.GetSkill(skills);
        if (levelSkill == null || levelSkill.m_info == null)
            return 0;

        // At or above the cap, the values are forced to 100 and 0, which still raises
        // OnLevelChanged, and no levels are gained.
        if (levelSkill.m_level >= 100f)
        {
            SetLevelAndAccumulator(levelSkill, 100f, 0f);
            return 0;
        }

        // The unit is the skill's own increase step, scaled by the game's
        // skill gain rate.
        float progress = levelSkill.m_info.m_increseStep * factor * Game.m_skillGainRate;
        if (progress <= 0f)
            return 0;

        // A negative stored accumulator is treated as 0 before the new progress is added.
        float accumulator = Mathf.Max(0f, levelSkill.m_accumulator) + progress;
        float level = levelSkill.m_level;
        int gained = 0;

        // A large XP reward can cover both this level and the next, so every
        // completed level is applied instead of clamping at the first threshold.
        while (level < 100f)
        {
            // Example: at level 3, needing 50, with 120 accumulated, the player reaches level 4
            // with 70 left. If level 4 needs 60, they reach level 5 with 10 left, and the loop
            // stops because 10 is below level 5's requirement, so it returns 2.
            int currentLevel = Mathf.FloorToInt(level);
            float requirement = LevelXpCalculator.GetRequirementForLevel(currentLevel);
            // A requirement of zero or less stops the loop, so levels are never climbed for free.
            if (requirement <= 0f)
                break;

            // The small tolerance lets an accumulator that is a rounding error short of the
            // requirement still level up.
            if (accumulator + 0.0001f < requirement)
                break;

            accumulator -= requirement;
            level = Mathf.Min(level + 1f, 100f);
            gained++;
            if (level >= 100f)
            {
                // Leftover progress is discarded once the cap is reached.
                accumulator = 0f;
                break;
            }
        }

        SetLevelAndAccumulator(levelSkill, level, accumulator);
        return gained;
    }

    private static void SetLevelAndAccumulator(Skills.Skill levelSkill, float level, float accumulator)
    {
        if (levelSkill == null)
            return;

        levelSkill.m_level = Mathf.Clamp(level, 0f, 100f);
        levelSkill.m_accumulator = Mathf.Max(0f, accumulator);
        OnLevelChanged?.Invoke();
    }
}
