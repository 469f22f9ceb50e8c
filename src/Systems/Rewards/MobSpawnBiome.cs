/*
 * Picks a monster's biome in three steps. Event-spawned monsters use RaidBiomes by prefab hash,
 * other monsters use the world generator's biome at their stored spawn point, and the biome at the
 * current position is the last resort.
 */
using UnityEngine;

namespace SkillsReworked.Systems.Rewards;

/// <summary>
/// Resolves which biome a monster belongs to: the biome of its recorded
/// spawn point, falling back to its current position.
/// </summary>
internal static class MobSpawnBiome
{
    public static Heightmap.Biome Of(Character mob)
    {
        Vector3 position = mob.transform.position;
        // An invalid or missing view skips both the event check and the stored spawn point.
        ZDO zdo = mob.m_nview != null && mob.m_nview.IsValid() ? mob.m_nview.GetZDO() : null;

        // Event-spawned monsters take the home biome of their prefab.
        if (zdo != null && zdo.GetBool(ZDOVars.s_eventCreature, false) && RaidBiomes.TryGet(zdo.GetPrefab(), out Heightmap.Biome raidBiome))
            return raidBiome;

        // With no stored spawn point, the current position is used instead.
        Vector3 spawnPoint = zdo != null ? zdo.GetVec3(ZDOVars.s_spawnPoint, position) : position;

        Heightmap.Biome biome = WorldGenerator.instance != null
            ? WorldGenerator.instance.GetBiome(spawnPoint)
            : Heightmap.Biome.None;

        // A None result from the generator, including when no generator exists, falls back to the
        // biome under the monster right now.
        return biome != Heightmap.Biome.None ? biome : Heightmap.FindBiome(position);
    }
}
