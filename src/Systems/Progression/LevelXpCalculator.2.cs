using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Rewards;
using UnityEngine;

namespace SkillsReworked.Systems.Progression
{
    public static class LevelXpCalculator
    {
        /// <summary>
        /// Example: level index 3 needs 4^1.5 * 0.5 + 0.5 = 4.5 XP to reach the next level.
        /// </summary>
        public static float GetRequirementForLevel(int levelIndex)
        {
            // Requirement = (Level + 1)^1.5 * 0.5 + 0.5.
            float raisedLevel = Mathf.Floor(levelIndex + 1f);
            return Mathf.Pow(raisedLevel, 1.5f) * 0.5f + 0.5f;
        }

        public static float GetCurrentLevelFraction(Skills.Skill levelSkill)
        {
            if (levelSkill == null) return 0f;
            int levelIndex = Mathf.FloorToInt(levelSkill.m_level);
            float requirement = GetRequirementForLevel(levelIndex);
            if (requirement <= 0f) return 0f;
            return Mathf.Clamp01(levelSkill.m_accumulator / requirement);
        }

        public static int GetPlayerLevel(Player player)
        {
            if (player == null) return 0;
            Skills skills = player.GetSkills();
            if (skills == null) return 0;
            Skills.Skill levelSkill = skills.GetSkill(SkillsReworkedPlugin.LevelSkillType);
            if (levelSkill == null) return 0;
            return Mathf.FloorToInt(levelSkill.m_level);
        }

        /// <summary>
        /// Biomes with no entry, including None, use the Meadows value.
        /// </summary>
        private static int GetOptimalLevelForBiome(Heightmap.Biome biome)
        {
            switch (biome)
            {
                case Heightmap.Biome.Meadows: return ModConfig.MeadowsOptimalLevel;
                case Heightmap.Biome.BlackForest: return ModConfig.BlackForestOptimalLevel;
                case Heightmap.Biome.Swamp: return ModConfig.SwampOptimalLevel;
                case Heightmap.Biome.Mountain: return ModConfig.MountainOptimalLevel;
                case Heightmap.Biome.Plains: return ModConfig.PlainsOptimalLevel;
                case Heightmap.Biome.Mistlands: return ModConfig.MistlandsOptimalLevel;
                case Heightmap.Biome.AshLands: return ModConfig.AshlandsOptimalLevel;
                case Heightmap.Biome.DeepNorth: return ModConfig.DeepNorthOptimalLevel;
            }

            return ModConfig.MeadowsOptimalLevel;
        }

        public static Heightmap.Biome GetMobBiome(Character mob)
        {
            if (mob == null) return Heightmap.Biome.Meadows;

            // Prefer spawn biome so mobs that wander into another biome keep the
            // XP scaling of where they spawned. Fall back to live position when
            // no spawn biome is tracked.
            var tracker = mob.GetComponent<MobBiomeTracker>();
            if (tracker != null && tracker.SpawnBiome != Heightmap.Biome.None)
            {
                return tracker.SpawnBiome;
            }

            return Heightmap.FindBiome(mob.transform.position);
        }

        /// <summary>
        /// Returns 1 when the player or mob is missing, so XP is left unscaled.
        /// </summary>
        public static float GetLevelBasedXpFactor(Player player, Character mob)
        {
            if (player == null || mob == null) return 1f;
            return GetLevelBasedXpFactor(player, GetMobBiome(mob));
        }

        public static float GetLevelBasedXpFactor(Player player, Heightmap.Biome biome)
        {
            if (player == null) return 1f;

            int playerLevel = GetPlayerLevel(player);
            int biomeOptimal = GetOptimalLevelForBiome(biome);
            // An optimal level of 0 or less turns off scaling for that biome.
            if (biomeOptimal <= 0) return 1f;

            // Only reduce when player is ABOVE the optimal level for the biome
            if (playerLevel <= biomeOptimal) return 1f;

            int levelDiff = playerLevel - biomeOptimal;
            int maxOver = ModConfig.XpMaxOverLevel;
            // Guards against dividing by zero or by a negative value.
            if (maxOver <= 0) maxOver = 1;

            float minFactor = ModConfig.XpMinFactor;
            if (minFactor < 0.01f) minFactor = 0.01f;
            if (minFactor > 1f) minFactor = 1f;

            // Linearly interpolate from 1.0 down to minFactor based on levels over
            float interpolation = Mathf.Clamp01((float)levelDiff / (float)maxOver);
            float finalFactor = Mathf.Lerp(1f, minFactor, interpolation);

            return Mathf.Clamp(finalFactor, minFactor, 1f);
        }

        public static float ApplyLevelScaling(Player player, Character mob, float xp)
        {
            if (xp <= 0f) return 0f;

            float factor = GetLevelBasedXpFactor(player, mob);
            return xp * factor;
        }

        public static float ApplyLevelScaling(Player player, Heightmap.Biome biome, float xp)
        {
            if (xp <= 0f) return 0f;

            float factor = GetLevelBasedXpFactor(player, biome);
            return xp * factor;
        }
    }
}
