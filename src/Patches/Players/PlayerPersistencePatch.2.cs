using HarmonyLib;
using SkillsReworked.Persistence;
using UnityEngine;

namespace SkillsReworked.Patches.Players;

[HarmonyPatch]
public static class PlayerPersistencePatch
{
    /// <summary>
    /// Before Player.Save runs, store our progression data.
    /// </summary>
    [HarmonyPrefix, HarmonyPatch(typeof(Player), nameof(Player.Save))]
    private static void Player_Save_Prefix(Player __instance)
    {
        // Runs before the vanilla save so the stored data is written in the same save.
        ProgressionPersistence.Store(__instance);
    }

    /// <summary>
    /// After Player.Load reads the character data, restore our persisted progression.
    /// </summary>
    [HarmonyPostfix, HarmonyPatch(typeof(Player), nameof(Player.Load))]
    private static void Player_Load_Postfix(Player __instance)
    {
        // Runs after Load so the vanilla character data is already in place.
        ProgressionPersistence.Restore(__instance);
    }
}
