using HarmonyLib;
using SkillsReworked.Persistence;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Migration;
using SkillsReworked.Systems.Progression;
using SkillsReworked.UI.LevelHud;
using UnityEngine;

namespace SkillsReworked.Patches.Players;

[HarmonyPatch]
public static class PlayerOnSpawnedPatch
{
    /// <summary>
    /// Restore persisted progression when the local player spawns, run the migration,
    /// apply attributes and refresh the level HUD.
    /// </summary>
    [HarmonyPostfix, HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
    private static void Player_OnSpawned_Postfix(Player __instance)
    {
        // Only the local player is restored, migrated and synced; remote players spawned here are
        // left alone.
        if (__instance == Player.m_localPlayer)
        {
            ProgressionPersistence.EnsureRestored(__instance);
            // Attributes are applied only when Begin returns true, so a deferred migration leaves
            // stats unapplied until later.
            if (MigrationService.Begin(__instance))
            {
                AttributeApplyService.Apply(__instance);
            }

            LevelXpHudController.RefreshForLocalPlayer();

            // Sync runs after restore and migration so the ZDO reflects the final values.
            ProgressionZdoSync.Sync(__instance);
        }
    }
}
