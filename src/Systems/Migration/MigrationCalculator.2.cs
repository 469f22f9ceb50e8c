using System.Collections.Generic;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Progression;
using UnityEngine;

namespace SkillsReworked.Systems.Migration
{
    /// <summary>
    /// Turns existing skill progress into a single level between 0 and 100 for each migration mode.
    /// </summary>
    public static class MigrationCalculator
    {
        public struct Result
        {
            public int Level;
            public float Remainder;
        }

        public static Result Compute(Player player, MigrationMode mode)
        {
            switch (mode)
            {
                case MigrationMode.HighestSkill:
                    return new Result { Level = GetHighestSkillLevel(player) };
                case MigrationMode.BossProgress:
                    return new Result { Level = GetBossProgressLevel(player) };
                default:
                    // Any mode other than HighestSkill and BossProgress, including PlayerChoice,
                    // falls back to the XP average.
                    return GetSkillXpLevel(player);
            }
        }

        /// <summary>
        /// Only managed skills with at least level 1 count; a missing player or skills gives an
        /// empty list.
        /// </summary>
        public static List<Skills.Skill> GetTrainedSkills(Player player)
        {
            var skills = new List<Skills.Skill>();
            Skills character = player != null ? player.GetSkills() : null;
            if (character == null) return skills;

            foreach (KeyValuePair<Skills.SkillType, Skills.Skill> entry in character.m_skillData)
            {
                if (entry.Value != null && entry.Value.m_level >= 1f
                    && Attributes.AttributeMappingService.IsManagedSkill(entry.Key))
                    skills.Add(entry.Value);
            }

            return skills;
        }

        private static int GetHighestSkillLevel(Player player)
        {
            int highest = 0;
            foreach (Skills.Skill skill in GetTrainedSkills(player))
                highest = Mathf.Max(highest, Mathf.FloorToInt(skill.m_level));

            return Mathf.Min(highest, 100);
        }

        private static Result GetSkillXpLevel(Player player)
        {
            List<Skills.Skill> skills = GetTrainedSkills(player);
            if (skills.Count == 0) return default;

            double totalXp = 0d;
            foreach (Skills.Skill skill in skills)
                totalXp += GetTotalXp(skill);

            // The average of total XP is spent level by level; for example an average of 150 with
            // requirements 100 and 80 gives level 1 with 50 left over.
            float averageXp = (float)(totalXp / skills.Count);
            int converted = 0;
            while (converted < 100)
            {
                float required = LevelXpCalculator.GetRequirementForLevel(converted);
                // The small tolerance keeps float rounding from stopping one level short when the
                // XP exactly matches the requirement.
                if (averageXp + 0.0001f < required) break;

                averageXp -= required;
                converted++;
            }

            return new Result
            {
                Level = converted,
                Remainder = converted < 100 ? Mathf.Max(0f, averageXp) : 0f
            };
        }

        private static float GetTotalXp(Skills.Skill skill)
        {
            int fullLevel = Mathf.FloorToInt(skill.m_level);
            float total = 0f;
            for (int level = 0; level < fullLevel; level++)
                total += LevelXpCalculator.GetRequirementForLevel(level);

            // The partial progress is clamped to the next level's requirement so a bad accumulator
            // cannot add more than one level.
            return total + Mathf.Clamp(skill.m_accumulator, 0f, LevelXpCalculator.GetRequirementForLevel(fullLevel));
        }

        private static int GetBossProgressLevel(Player player)
        {
            int[] optimalLevels =
            {
                ModConfig.MeadowsOptimalLevel,
                ModConfig.BlackForestOptimalLevel,
                ModConfig.SwampOptimalLevel,
                ModConfig.MountainOptimalLevel,
                ModConfig.PlainsOptimalLevel,
                ModConfig.MistlandsOptimalLevel,
                ModConfig.AshlandsOptimalLevel
            };

            int target = 0;
            string[] keys = BossProgressionService.DefeatKeys;
            // Later biomes overwrite earlier ones, so the last defeated key in order wins, not the
            // highest configured level.
            for (int i = 0; i < keys.Length && i < optimalLevels.Length; i++)
            {
                // A boss counts as defeated through either the player's own key or the world's
                // global key.
                bool defeated = (player != null && player.HaveUniqueKey(keys[i]))
                    || (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(keys[i]));
                if (defeated)
                    target = optimalLevels[i];
            }

            return Mathf.Clamp(target, 0, 100);
        }
    }
}
