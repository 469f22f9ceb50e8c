/*
 * Fills a table from prefab hash to biome once, in the static constructor, and answers lookups
 * from it. MobSpawnBiome uses it for event-spawned monsters, so a prefab with no entry there falls
 * through to the spawn-point rules.
 */
using System.Collections.Generic;

namespace SkillsReworked.Systems.Rewards;

/// <summary>
/// The home biome of monsters spawned by events, keyed by prefab hash.
/// Monsters with no entry stay unmapped.
/// </summary>
internal static class RaidBiomes
{
    /// <summary>
    /// Keys are the GetStableHashCode of each prefab name, so they can be compared with the prefab
    /// hash read from a ZDO.
    /// </summary>
    private static readonly Dictionary<int, Heightmap.Biome> ByPrefab = new Dictionary<int, Heightmap.Biome>();

    static RaidBiomes()
    {
        Add(Heightmap.Biome.Meadows, "Boar", "Neck");
        Add(Heightmap.Biome.BlackForest, "Greydwarf", "Greydwarf_Elite", "Greydwarf_Shaman", "Greyling", "Skeleton_Meadows", "Skeleton_Hildir_nochest");
        Add(Heightmap.Biome.Swamp, "Draugr", "Skeleton", "Troll");
        Add(Heightmap.Biome.Mountain, "Hatchling", "Wolf", "Skeleton_Poison", "Blob", "BlobElite", "Surtling", "Ghost", "Wraith", "Bat", "Fenring", "Fenring_Cultist", "Fenring_Cultist_Hildir_nochest");
        Add(Heightmap.Biome.Plains, "Goblin", "GoblinBrute", "GoblinShaman", "GoblinBruteBros_nochest");
        Add(Heightmap.Biome.Mistlands, "Seeker", "SeekerBrood", "SeekerBrute", "Gjall", "Tick");
        Add(Heightmap.Biome.AshLands, "Charred_Archer", "Charred_Melee", "Charred_Twitcher");
        Add(Heightmap.Biome.DeepNorth, "Elaking", "ElakingLantern", "ElakingMole", "JotunWarrior", "Goblin_Gem");
    }

    private static void Add(Heightmap.Biome biome, params string[] prefabs)
    {
        // The indexer overwrites existing entries, so a name listed under two biomes keeps the
        // later one.
        foreach (string prefab in prefabs)
            ByPrefab[prefab.GetStableHashCode()] = biome;
    }

    /// <summary>
    /// An unknown hash returns false, with biome set to its default value.
    /// </summary>
    public static bool TryGet(int prefabHash, out Heightmap.Biome biome) => ByPrefab.TryGetValue(prefabHash, out biome);
}
