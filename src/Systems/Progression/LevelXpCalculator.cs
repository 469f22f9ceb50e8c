/*
 * Defines the XP needed per level, the fraction of the current level already earned, and how much
 * a kill's XP shrinks when the player's level exceeds the optimal level for the mob's biome. The
 * player's level is the floor of one skill's level. A wild mob's biome is recorded once and
 * reused, so XP scaling follows where the mob spawned, not where it was killed. The
 * ApplyLevelScaling overloads are the entry points: they find the factor through the biome lookup
 * and the level curve.
 */
namespace SkillsReworked.Systems.Progression;

using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Rewards;
using UnityEngine;

/// <summary>Level requirement curve and player-vs-mob XP scaling.</summary>
public static class LevelXpCalculator
{
    /// <summary>XP required to advance from <paramref name="levelIndex"/> to the next level.</summary>
    public static float GetRequirementForLevel(int levelIndex)
    {
        // The floor does nothing for an integer input. Worked values: level 0 needs 1^1.5*0.5+0.5
        // = 1, level 3 needs 4^1.5*0.5+0.5 = 4.5, and level 8 needs 27*0.5+0.5 = 14.
        float next = Mathf.Floor(levelIndex + 1f);
        return Mathf.Pow(next, 1.5f) * 0.5f + 0.5f;
    }

    public static float GetCurrentLevelFraction(Skills.Skill levelSkill)
    {
        if (levelSkill == null)
        {
            return 0f;
        }

        // The whole part of m_level picks the bracket and m_accumulator holds the progress inside
        // it. At level 3.0 with accumulator 2.25 against a requirement of 4.5, the result is 0.5.
        int index = Mathf.FloorToInt(levelSkill.m_level);
        float required = GetRequirementForLevel(index);
        if (required <= 0f)
        {
            return 0f;
        }

        return Mathf.Clamp01(levelSkill.m_accumulator / required);
    }

    public static int GetPlayerLevel(Player player)
    {
        if (player == null)
        {
            return 0;
        }

        Skills skills = player.GetSkills();
        if (skills == null)
        {
            return 0;
        }

        Skills.Skill levelSkill = skills.GetSkill(SkillsReworkedPlugin.LevelSkillType);
        if (levelSkill == null)
        {
            return 0;
        }

        return Mathf.FloorToInt(levelSkill.m_level);
    }

    private static int GetOptimalLevelForBiome(Heightmap.Biome biome)
    {
        // Any biome not listed, including None, falls back to the Meadows value.
        return biome switch
        {
            Heightmap.Biome.Meadows => ModConfig.MeadowsOptimalLevel,
            Heightmap.Biome.BlackForest => ModConfig.BlackForestOptimalLevel,
            Heightmap.Biome.Swamp => ModConfig.SwampOptimalLevel,
            Heightmap.Biome.Mountain => ModConfig.MountainOptimalLevel,
            Heightmap.Biome.Plains => ModConfig.PlainsOptimalLevel,
            Heightmap.Biome.Mistlands => ModConfig.MistlandsOptimalLevel,
            Heightmap.Biome.AshLands => ModConfig.AshlandsOptimalLevel,
            Heightmap.Biome.DeepNorth => ModConfig.DeepNorthOptimalLevel,
            _ => ModConfig.MeadowsOptimalLevel,
        };
    }

    /// <summary>
    /// The biome a mob belongs to for XP scaling: players and tamed creatures use
    /// the biome they stand in, wild mobs keep the biome recorded for their spawn.
    /// </summary>
    public static Heightmap.Biome GetMobBiome(Character mob)
    {
        if (mob == null)
        {
            return Heightmap.Biome.Meadows;
        }

        if (mob.IsPlayer() || mob.IsTamed())
        {
            return Heightmap.FindBiome(mob.transform.position);
        }

        // The tracker is attached on first query, so a mob that has never been asked about gets
        // one the first time its XP is scaled.
        MobBiomeTracker tracker = mob.GetComponent<MobBiomeTracker>();
        if (tracker == null)
        {
            tracker = mob.gameObject.AddComponent<MobBiomeTracker>();
        }

        // None means no biome has been recorded yet. The spawn biome is filled in only then and is
        // not overwritten on later calls.
        if (tracker.SpawnBiome == Heightmap.Biome.None)
        {
            tracker.SpawnBiome = MobSpawnBiome.Of(mob);
        }

        return tracker.SpawnBiome;
    }

    public static float GetLevelBasedXpFactor(Player player, Character mob)
    {
        if (player == null || mob == null)
        {
            return 1f;
        }

        return GetLevelBasedXpFactor(player, GetMobBiome(mob));
    }

    /// <summary>
    /// XP reduction for killing a mob from a biome below the player's level.
    /// Farming below your level yields less, pushing you toward the harder
    /// biomes: factor = 1 at or below the biome's optimal level, falling
    /// linearly to <see cref="ModConfig.XpMinFactor"/> once the player
    /// out-levels it by <see cref="ModConfig.XpMaxOverLevel"/>.
    /// </summary>
    public static float GetLevelBasedXpFactor(Player player, Heightmap.Biome biome)
    {
        if (player == null)
        {
            return 1f;
        }

        int playerLevel = GetPlayerLevel(player);
        int optimalLevel = GetOptimalLevelForBiome(biome);
        // A configured optimal level of zero or less turns scaling off for that biome.
        if (optimalLevel <= 0)
        {
            return 1f;
        }

        if (playerLevel <= optimalLevel)
        {
            return 1f;
        }

        // Example: player level 30, optimal level 20, span 20 and minimum 0.25 give over = 10 and
        // t = 0.5, so the factor is Lerp(1, 0.25, 0.5) = 0.625. At level 40 or above the factor
        // stays at 0.25.
        int over = playerLevel - optimalLevel;
        int span = ModConfig.XpMaxOverLevel;
        // A non-positive span is treated as 1, so a player one level over the optimum already gets
        // the minimum factor, and there is no division by zero.
        if (span <= 0)
        {
            span = 1;
        }

        float minFactor = ModConfig.XpMinFactor;
        // The floor of 0.01 keeps a kill from giving zero XP, whatever the configured minimum.
        minFactor = Mathf.Clamp(minFactor, 0.01f, 1f);
        float t = Mathf.Clamp01(over / (float)span);
        float factor = Mathf.Lerp(1f, minFactor, t);

        return Mathf.Clamp(factor, minFactor, 1f);
    }

    /// <summary>Scales raw XP by level gap: killing below your level yields less.</summary>
    public static float ApplyLevelScaling(Player player, Character mob, float xp)
    {
        // Zero or negative XP returns 0 before any lookup, so negative input never comes back
        // negative and a wild mob gets no tracker from this call.
        if (xp <= 0f)
        {
            return 0f;
        }

        return xp * GetLevelBasedXpFactor(player, mob);
    }

    public static float ApplyLevelScaling(Player player, Heightmap.Biome biome, float xp)
    {
        if (xp <= 0f)
        {
            return 0f;
        }

        return xp * GetLevelBasedXpFactor(player, biome);
    }
}
