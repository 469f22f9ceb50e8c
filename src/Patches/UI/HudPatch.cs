/*
 * Harmony postfixes on the game's Hud tick the level XP HUD controller each frame with the frame's
 * delta time and notify it on destroy.
 */
using HarmonyLib;
using SkillsReworked.UI.LevelHud;
using UnityEngine;

namespace SkillsReworked.Patches.UI;

[HarmonyPatch]
public static class HudPatch
{
    [HarmonyPostfix]
    [HarmonyPatch(typeof(Hud), nameof(Hud.Update))]
    private static void Hud_Update_Postfix()
    {
        LevelXpHudController.Update(Time.deltaTime);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Hud), nameof(Hud.OnDestroy))]
    private static void Hud_OnDestroy_Postfix(Hud __instance)
    {
        // Passes the Hud being destroyed to the controller.
        LevelXpHudController.OnHudDestroy(__instance);
    }
}
