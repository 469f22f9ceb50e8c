/*
 * Intercepts Skills.RaiseSkill so that skill use feeds the single level. Raising the level skill
 * goes straight to level XP. Any other skill can add level XP scaled by SkillUseXpFactor, and only
 * skills mapped as vanilla continue to the original method. GrantLevelXp applies the XP,
 * rebalances under a skill cap, announces the level-up and refreshes the local skill panel.
 */
using HarmonyLib;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Migration;
using SkillsReworked.Systems.Progression;
using SkillsReworked.UI.SkillPanel;
using UnityEngine;

namespace SkillsReworked.Patches.SkillSystem
{
    [HarmonyPatch(typeof(Skills), nameof(Skills.RaiseSkill))]
    public static class SkillsRaiseSkillPatch
    {
        [HarmonyPrefix]
        private static bool Prefix(Skills __instance, Skills.SkillType skillType, float factor)
        {
            // A missing instance or a non-positive factor skips both level XP and the vanilla
            // raise.
            if (__instance == null || factor <= 0f)
                return false;
            // While migration is pending, the local player's skills gain nothing.
            if (MigrationService.IsPending && __instance.m_player == Player.m_localPlayer)
                return false;

            if (skillType == SkillsReworkedPlugin.LevelSkillType)
            {
                GrantLevelXp(__instance, factor);
                return false;
            }

            AttributeMappingService.BuildRegisteredSkills(__instance);

            // With a factor of 1 and SkillUseXpFactor 0.5, the level gains 0.5; a bonus of 0 turns
            // this off.
            var bonus = ModConfig.SkillUseXpFactor;
            if (bonus > 0f && AttributeMappingService.GrantsLevelXp(skillType))
                GrantLevelXp(__instance, factor * bonus);

            // Returning false for non-vanilla skills keeps their own levels from rising; they only
            // add level XP.
            return AttributeMappingService.IsVanillaSkill(skillType);
        }

        private static void GrantLevelXp(Skills skills, float factor)
        {
            var level = LevelSkillService.GetSkill(skills);
            if (level == null)
                return;

            var gained = LevelProgressionService.AddXp(skills, factor);
            // Nothing below runs unless AddXp reports a gain.
            if (gained <= 0)
                return;

            if (skills.m_useSkillCap)
                skills.RebalanceSkills(SkillsReworkedPlugin.LevelSkillType);

            var player = skills.m_player;
            if (player == null)
                return;

            // m_level is read after AddXp, so the level-up reports the new level.
            player.OnSkillLevelup(SkillsReworkedPlugin.LevelSkillType, level.m_level);

            if (player == Player.m_localPlayer)
            {
                SkillUiController.BaseAvailablePoints = AttributePointService.GetAvailablePoints(player);
                SkillUiController.RefreshPointsBadge();
                SkillUiController.RefreshDialogSoft();
            }
        }
    }
}
