using HarmonyLib;
using SkillsReworked.UI.LevelHud;
using UnityEngine;

namespace SkillsReworked.Patches.SkillSystem;

[HarmonyPatch(typeof(Skills), nameof(Skills.CheatRaiseSkill))]
public static class SkillsCheatRaiseSkillPatch
{
    [HarmonyPrefix]
    private static void Prefix(Skills __instance, out long __state)
    {
        // Takes the attribute signature before the cheat so the postfix can tell whether
        // attributes changed.
        __state = SkillsReworked.Systems.Attributes.AttributeApplyService.GetAttributeSignature(__instance);
    }

    [HarmonyPostfix]
    private static void Postfix(Skills __instance, long __state)
    {
        if (__instance == null)
        {
            return;
        }

        Player player = __instance.m_player;
        // Only the local player's changes are applied and shown.
        if (player == null || player != Player.m_localPlayer)
        {
            return;
        }

        // Only reapply when the change actually involved an attribute.
        if (SkillsReworked.Systems.Attributes.AttributeApplyService.GetAttributeSignature(__instance) != __state)
        {
            SkillsReworked.Systems.Attributes.AttributeApplyService.Apply(player);
        }

        // The HUD and the panel refresh whether or not an attribute changed, since the level skill
        // may have.
        LevelXpHudController.RefreshForLocalPlayer();

        // Syncs progression after a raise. The reset patch below does not call this.
        SkillsReworked.Systems.Progression.ProgressionZdoSync.Sync(player);

        SkillsReworked.UI.SkillPanel.SkillUiController.RefreshAfterProgressionChange(player);
    }
}

[HarmonyPatch(typeof(Skills), nameof(Skills.CheatResetSkill))]
public static class SkillsCheatResetSkillPatch
{
    [HarmonyPrefix]
    private static void Prefix(Skills __instance, out long __state)
    {
        __state = SkillsReworked.Systems.Attributes.AttributeApplyService.GetAttributeSignature(__instance);
    }

    [HarmonyPostfix]
    private static void Postfix(Skills __instance, long __state)
    {
        if (__instance == null)
        {
            return;
        }

        Player player = __instance.m_player;
        if (player == null || player != Player.m_localPlayer)
        {
            return;
        }

        // Only reapply when an attribute was involved; otherwise unrelated skill
        // resets would still re-apply every attribute.
        if (SkillsReworked.Systems.Attributes.AttributeApplyService.GetAttributeSignature(__instance) != __state)
        {
            SkillsReworked.Systems.Attributes.AttributeApplyService.Apply(player);
        }

        LevelXpHudController.RefreshForLocalPlayer();

        SkillsReworked.UI.SkillPanel.SkillUiController.RefreshAfterProgressionChange(player);
    }
}
