/*
 * Writes progression into the player before vanilla Save serializes it, and restores it after
 * vanilla Load has filled the player.
 */
using HarmonyLib;
using SkillsReworked.Persistence;

namespace SkillsReworked.Patches.Players
{
    [HarmonyPatch]
    public static class PlayerPersistencePatch
    {
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Player), nameof(Player.Save))]
        private static void Player_Save_Prefix(Player __instance) => ProgressionPersistence.Store(__instance);

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Player), nameof(Player.Load))]
        private static void Player_Load_Postfix(Player __instance) => ProgressionPersistence.Restore(__instance);
    }
}
