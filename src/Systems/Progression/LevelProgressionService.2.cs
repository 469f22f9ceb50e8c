using System;
using UnityEngine;

namespace SkillsReworked.Systems.Progression
{
    public static class LevelProgressionService
    {
        // Fired after any change to level/accumulator.
        public static event Action OnLevelChanged;

        public static void Reset(Skills skills)
        {
            Skills.Skill levelSkill = LevelSkillService.GetSkill(skills);
            if (levelSkill == null) return;

            SetLevelAndAccumulator(levelSkill, 0f, 0f);
        }

        public static void SetLevel(Skills skills, int level, float accumulator)
        {
            Skills.Skill levelSkill = LevelSkillService.GetSkill(skills);
            if (levelSkill == null) return;

            SetLevelAndAccumulator(levelSkill, level, accumulator);
        }

        public static bool TryConsumeWholeLevels(Skills skills, int levelLoss)
        {
            if (skills == null || levelLoss <= 0) return false;

            Skills.Skill levelSkill = LevelSkillService.GetSkill(skills);
            if (levelSkill == null) return false;

            // Drops whole levels and clears progress within the level, never going below level 0.
            SetLevelAndAccumulator(levelSkill, Mathf.Max(0f, levelSkill.m_level - levelLoss), 0f);
            return true;
        }

        /// <summary>
        /// Removes a fraction of one level's requirement. If the current progress is too small, the
        /// rest is taken from the previous level. Example: 0.3 progress and a 0.5 loss leaves the
        /// previous level at 0.8 progress. At most one level is lost; at level 0 the result is 0.
        /// </summary>
        public static bool ApplyDeathFractionLoss(Skills skills, float fraction)
        {
            if (skills == null) return false;

            Skills.Skill levelSkill = LevelSkillService.GetSkill(skills);
            if (levelSkill == null) return false;

            fraction = Mathf.Clamp01(fraction);
            // A zero loss still counts as handled.
            if (fraction <= 0f) return true;

            int currentLevel = Mathf.FloorToInt(levelSkill.m_level);
            float currentRequirement = LevelXpCalculator.GetRequirementForLevel(currentLevel);
            if (currentRequirement <= 0f) return true;

            float currentFraction = Mathf.Clamp01(levelSkill.m_accumulator / currentRequirement);
            if (currentFraction >= fraction)
            {
                float remainingFraction = currentFraction - fraction;
                SetLevelAndAccumulator(levelSkill, levelSkill.m_level, remainingFraction * currentRequirement);
                return true;
            }

            float overflow = fraction - currentFraction;

            if (currentLevel > 0)
            {
                int previousLevel = currentLevel - 1;
                float previousRequirement = LevelXpCalculator.GetRequirementForLevel(previousLevel);
                float newFraction = 1f - overflow;

                if (newFraction <= 0f)
                {
                    SetLevelAndAccumulator(levelSkill, previousLevel, 0f);
                }
                else
                {
                    SetLevelAndAccumulator(levelSkill, previousLevel, newFraction * previousRequirement);
                }
            }
            else
            {
                SetLevelAndAccumulator(levelSkill, 0f, 0f);
            }

            return true;
        }

        /// <summary>
        /// Returns the number of levels gained. Extra XP carries over into the next level; level
        /// 100 is the cap and clears leftover progress.
        /// </summary>
        public static int AddXp(Skills skills, float factor)
        {
            if (skills == null || factor <= 0f) return 0;

            Skills.Skill levelSkill = LevelSkillService.GetSkill(skills);
            if (levelSkill == null || levelSkill.m_info == null) return 0;

            if (levelSkill.m_level >= 100f)
            {
                SetLevelAndAccumulator(levelSkill, 100f, 0f);
                return 0;
            }

            // The factor scales the skill's base step and the world skill gain rate.
            float rawXp = levelSkill.m_info.m_increseStep * factor * Game.m_skillGainRate;
            if (rawXp <= 0f) return 0;

            float accumulator = Mathf.Max(0f, levelSkill.m_accumulator) + rawXp;
            float level = levelSkill.m_level;
            int gained = 0;

            while (level < 100f)
            {
                int levelIndex = Mathf.FloorToInt(level);
                float requirement = LevelXpCalculator.GetRequirementForLevel(levelIndex);
                if (requirement <= 0f) break;

                // Small epsilon guards against float rounding leaving the accumulator
                // just below the requirement.
                if (accumulator + 0.0001f < requirement) break;

                accumulator -= requirement;
                level = Mathf.Min(level + 1f, 100f);
                gained++;

                if (level >= 100f)
                {
                    accumulator = 0f;
                    break;
                }
            }

            SetLevelAndAccumulator(levelSkill, level, accumulator);
            return gained;
        }

        private static void SetLevelAndAccumulator(Skills.Skill levelSkill, float level, float accumulator)
        {
            if (levelSkill == null) return;

            // Every write goes through here, so the level stays within 0..100, the accumulator is
            // never negative and listeners always fire.
            levelSkill.m_level = Mathf.Clamp(level, 0f, 100f);
            levelSkill.m_accumulator = Mathf.Max(0f, accumulator);
            OnLevelChanged?.Invoke();
        }
    }
}
