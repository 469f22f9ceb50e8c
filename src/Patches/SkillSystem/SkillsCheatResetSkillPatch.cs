/*
 * Harmony prefix and postfix around Skills.CheatResetSkill. They use the same signature check as
 * the raise patch, reapplying attributes only if the signature changed. For the local player the
 * postfix refreshes the level HUD, syncs progression through ProgressionZdoSync and refreshes the
 * skills screen, as the raise patch does.
 */
using HarmonyLib;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Progression;
using SkillsReworked.UI.LevelHud;
using SkillsReworked.UI.SkillPanel;

namespace SkillsReworked.Patches.SkillSystem
{
    [HarmonyPatch(typeof(Skills), nameof(Skills.CheatResetSkill))]
    public static class SkillsCheatResetSkillPatch
    {
        // Runs before OwnSkillCheatsPatch (800), so the signature is taken before any change even
        // where a prefix that returns false does not stop the later ones.
        [HarmonyPrefix]
        [HarmonyPriority(900)]
        private static void Prefix(Skills __instance, out long __state)
        {
            // The snapshot is taken before the reset so the postfix can tell whether attribute
            // state changed.
            __state = AttributeApplyService.GetAttributeSignature(__instance);
        }

        [HarmonyPostfix]
        private static void Postfix(Skills __instance, long __state)
        {
            if (__instance == null) { return; }
            var player = __instance.m_player;
            // Only resets on the local player's own Skills go on to the refresh steps.
            if (player == null || player != Player.m_localPlayer) { return; }

            if (AttributeApplyService.GetAttributeSignature(__instance) != __state)
                AttributeApplyService.Apply(player);

            LevelXpHudController.RefreshForLocalPlayer();
            ProgressionZdoSync.Sync(player);
            SkillUiController.RefreshAfterProgressionChange(player);
        }
    }
}
