using HarmonyLib;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Migration;
using SkillsReworked.Systems.Progression;
using SkillsReworked.UI.SkillPanel;
using UnityEngine;

namespace SkillsReworked.Patches.SkillSystem;

[HarmonyPatch(typeof(Skills), nameof(Skills.RaiseSkill))]
public static class SkillsRaiseSkillPatch
{
    /// <summary>
    /// Prefix for vanilla skill raising.
    /// - Route the special Level skill directly to <see cref="LevelProgressionService"/>
    /// - Convert mapped skill level-ups to Level XP when configured
    /// - For vanilla-only skills, allow base RaiseSkill to run
    /// </summary>
    [HarmonyPrefix]
    private static bool Prefix(Skills __instance, Skills.SkillType skillType, float factor)
    {
        // Returning false on zero or negative factor also suppresses the vanilla raise.
        if (__instance == null || factor <= 0f)
            return false;

        // While migration is pending, the local player's skill gains are thrown away entirely.
        if (MigrationService.IsPending && __instance.m_player == Player.m_localPlayer)
            return false;

        // The Level skill is raised through its own progression.
        if (skillType == SkillsReworkedPlugin.LevelSkillType)
        {
            GrantLevelXp(__instance, factor);
            return false;
        }
        // The mapping is rebuilt first so skills registered late are classified before
        // GrantsLevelXp and IsVanillaSkill are checked.
        AttributeMappingService.BuildRegisteredSkills(__instance);

        // skill use is converted to Level XP for skills that grant it
        float conversion = ModConfig.SkillUseXpFactor;
        // Example: factor 1 with SkillUseXpFactor 0.5 grants 0.5 Level XP; a factor of 0 turns the
        // conversion off.
        if (conversion > 0f && AttributeMappingService.GrantsLevelXp(skillType))
            GrantLevelXp(__instance, factor * conversion);

        // Only vanilla skills are raised by the base method.
        return AttributeMappingService.IsVanillaSkill(skillType);
    }

    private static void GrantLevelXp(Skills skills, float factor)
    {
        Skills.Skill level = LevelSkillService.GetSkill(skills);
        if (level == null)
            return;

        // AddXp returns whole levels gained; partial XP is stored and the steps below only run on
        // a level-up.
        int gained = LevelProgressionService.AddXp(skills, factor);
        if (gained <= 0)
            return; // No full level gained yet.

        if (skills.m_useSkillCap)
            skills.RebalanceSkills(SkillsReworkedPlugin.LevelSkillType);

        Player owner = skills.m_player;
        if (owner == null)
            return;

        owner.OnSkillLevelup(SkillsReworkedPlugin.LevelSkillType, level.m_level); // Standard raise-skill hook

        // The point UI reads the budget captured when the panel opened — refresh it once the
        // level lands so newly earned points surface in the dialog immediately.
        if (owner == Player.m_localPlayer)
        {
            SkillUiController.BaseAvailablePoints = AttributePointService.GetAvailablePoints(owner);
            SkillUiController.RefreshPointsBadge();
            SkillUiController.RefreshDialogSoft();
        }
    }
}
