/*
 * Once the local player has spawned, restores saved progression, starts migration and applies
 * attributes if migration begins. It then refreshes the level HUD and publishes progression to the
 * player's ZDO. The order matters because migration and the HUD read the restored data.
 */
using HarmonyLib;
using SkillsReworked.Persistence;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Migration;
using SkillsReworked.Systems.Progression;
using SkillsReworked.UI.LevelHud;
using UnityEngine;

namespace SkillsReworked.Patches.Players
{
    /// <summary>
    /// Kept separate from <see cref="PlayerPersistencePatch"/>: those hooks run during Player.Save/Load,
    /// while these run once the local player has spawned. Only the local player is handled.
    /// </summary>
    [HarmonyPatch]
    public static class PlayerOnSpawnedPatch
    {
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
        private static void Player_OnSpawned_Postfix(Player __instance)
        {
            // Remote players also spawn through this method, and they are skipped.
            if (__instance != Player.m_localPlayer)
                return;

            // Restore progression before migration and before anything reads level or prestige rank.
            ProgressionPersistence.EnsureRestored(__instance);

            // Attributes are applied only when Begin returns true.
            if (MigrationService.Begin(__instance))
            {
                AttributeApplyService.Apply(__instance);
            }

            LevelXpHudController.RefreshForLocalPlayer();
            ProgressionZdoSync.Sync(__instance);
        }
    }
}
