using HarmonyLib;
using SkillsReworked.Systems.Rewards;
using UnityEngine;

namespace SkillsReworked.Patches.Characters;

/// <summary>
/// Patch on Character.Awake: tracks the biome in which a character spawns.
/// </summary>
[HarmonyPatch(typeof(Character), nameof(Character.Awake))]
public static class CharacterAwakePatch
{
    /// <summary>
    /// Postfix on Character.Awake: gets or adds a <see cref="MobBiomeTracker"/> on the character and sets its <see cref="MobBiomeTracker.SpawnBiome">SpawnBiome</see> to the biome found via Heightmap.FindBiome at the character's position.
    /// </summary>
    private static void Postfix(Character __instance)
    {
        // The implicit Unity bool also catches destroyed objects, not only null.
        if (!__instance) return;
        if (__instance.IsPlayer() || __instance.IsTamed())
            return;

        MobBiomeTracker tracker = __instance.GetComponent<MobBiomeTracker>();
        if (tracker == null)
            tracker = __instance.gameObject.AddComponent<MobBiomeTracker>();
        // The biome is recorded at spawn, so a mob that wanders keeps its spawn biome for XP.
        tracker.SpawnBiome = Heightmap.FindBiome(__instance.transform.position);
    }
}
