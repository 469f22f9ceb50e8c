using System.Collections.Generic;
using HarmonyLib;
using SkillsReworked.Bootstrap;
using SkillsReworked.Integration.SkillManager;
using SkillsReworked.Systems.Attributes;
using UnityEngine;

namespace SkillsReworked.Patches.SkillSystem;

[HarmonyPatch(typeof(Skills), nameof(Skills.GetSkillList))]
public static class SkillsGetSkillListPatch
{
    /// <summary>
    /// Build the list of skills displayed in vanilla charpanel:
    /// - All skills from the vanilla skills array (preserving order)
    /// - Dynamically registered skills (SkillManager etc.)
    /// - Ensure no duplicates
    /// - Order: Level first, then by attribute, then the remaining vanilla skills
    /// </summary>
    [HarmonyPostfix, HarmonyPriority(Priority.Last)]
    private static void Postfix(Skills __instance, List<Skills.Skill> __result)
    {
        // Harmony hands this postfix the same list the caller receives, so it is rebuilt in place
        // below rather than replaced.
        if (__instance == null || __result == null)
            return;

        // Custom defs must be registered and the mapping rebuilt before ordering, or newly added
        // skills would be missing or get the wrong sort key.
        SkillManagerIntegration.TryInjectCustomSkillDefs(__instance);
        AttributeMappingService.BuildRegisteredSkills(__instance);

        var ordered = new List<Skills.Skill>();
        var seen = new HashSet<Skills.SkillType>();
        var skillData = __instance.m_skillData;

        // First: replicate the vanilla skills array order
        if (__instance.m_skills != null)
        {
            foreach (Skills.SkillDef def in __instance.m_skills)
            {
                if (def == null) continue;

                Skills.SkillType type = def.m_skill;
                if (type == Skills.SkillType.None || type == Skills.SkillType.All)
                    continue;

                // HashSet.Add returns false for a type already taken, so a skill type appears only
                // once even if the defs array lists it twice.
                if (!seen.Add(type))
                    continue;

                Skills.Skill skill = null;
                // When m_skillData is null, skill stays null and a detached Skill is built below,
                // shown but not stored.
                if (skillData != null && !skillData.TryGetValue(type, out skill))
                {
                    // Not yet in dictionary — create and register
                    skill = new Skills.Skill(def);
                    skillData[type] = skill;
                }

                if (skill == null)
                    skill = new Skills.Skill(def);

                ordered.Add(skill);
            }
        }

        // Second: append any dynamically registered skills not in the array
        foreach (Skills.Skill skill in __result)
        {
            // Entries without m_info have no type to deduplicate or sort by, so they are dropped
            // from the result.
            if (skill?.m_info == null)
                continue;

            Skills.SkillType type = skill.m_info.m_skill;
            if (!seen.Add(type))
                continue;

            ordered.Add(skill);
        }

        // Sort: Level first, then attribute-mapped, then non-attribute vanilla skills
        ordered.Sort((a, b) =>
        {
            // List.Sort is not stable, so equal keys are broken by enum value to keep the order
            // fixed between calls.
            if (a?.m_info == null || b?.m_info == null)
                return 0;

            Skills.SkillType typeA = a.m_info.m_skill;
            Skills.SkillType typeB = b.m_info.m_skill;

            int cmp = SortKey(typeA).CompareTo(SortKey(typeB));
            return cmp != 0 ? cmp : typeA.CompareTo(typeB);
        });

        __result.Clear();
        __result.AddRange(ordered);
    }

    /// <summary>
    /// Keys: Level 0, active attribute skill attr*10+10, inactive attribute skill 200, mapped skill
    /// attr*10+11, anything else 100. Example: attribute 2 gives 30 for its skill and 31 for skills
    /// mapped to it.
    /// </summary>
    private static int SortKey(Skills.SkillType type)
    {
        if (type == SkillsReworkedPlugin.LevelSkillType)
            return 0;

        if (AttributeRegistry.TryGetAttribute(type, out AttributeId attr))
        {
            return AttributeMappingService.IsActive(attr) ? (int)attr * 10 + 10 : 200;
        }

        if (AttributeMappingService.TryGetAttributeFor(type, out AttributeId info))
        {
            return (int)info * 10 + 11;
        }

        return 100; // non-attribute vanilla skills
    }
}
