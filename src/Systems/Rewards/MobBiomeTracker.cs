using UnityEngine;

namespace SkillsReworked.Systems.Rewards;

/// <summary>
/// Remembers the biome a creature spawned in, so its kill XP is scaled by where it came from
/// rather than where it died. None means not recorded yet.
/// </summary>
public class MobBiomeTracker : MonoBehaviour
{
    public Heightmap.Biome SpawnBiome = Heightmap.Biome.None;
}
