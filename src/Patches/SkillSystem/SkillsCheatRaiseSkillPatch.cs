/*
 * Harmony prefix and postfix around Skills.CheatRaiseSkill. The prefix stores the attribute
 * signature before the change. For the local player, the postfix reapplies attributes only if that
 * signature changed, then refreshes the level HUD, syncs progression through ProgressionZdoSync
 * and refreshes the skills screen.
 */
using HarmonyLib;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Progression;
using SkillsReworked.UI.LevelHud;
using SkillsReworked.UI.SkillPanel;

namespace SkillsReworked.Patches.SkillSystem
{
    [HarmonyPatch(typeof(Skills), nameof(Skills.CheatRaiseSkill))]
    public static class SkillsCheatRaiseSkillPatch
    {
        // Runs before OwnSkillCheatsPatch (800), so the signature is taken before any change even
        // where a prefix that returns false does not stop the later ones.
        [HarmonyPrefix]
        [HarmonyPriority(900)]
        private static void Prefix(Skills __instance, out long __state)
        {
            __state = AttributeApplyService.GetAttributeSignature(__instance);
        }

        [HarmonyPostfix]
        private static void Postfix(Skills __instance, long __state)
        {
            if (__instance == null) { return; }
            var player = __instance.m_player;
            // Raises on any other player's Skills trigger no refresh.
            if (player == null || player != Player.m_localPlayer) { return; }

            // Comparing signatures avoids a full Apply when the raise did not touch anything the
            // signature covers.
            if (AttributeApplyService.GetAttributeSignature(__instance) != __state)
                AttributeApplyService.Apply(player);

            // Runs on every local raise, including raises of our own skills whose original method
            // was skipped by OwnSkillCheatsPatch.Raise.
            LevelXpHudController.RefreshForLocalPlayer();
            ProgressionZdoSync.Sync(player);
            SkillUiController.RefreshAfterProgressionChange(player);
        }
    }
}
