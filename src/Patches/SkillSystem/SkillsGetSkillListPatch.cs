/*
 * Rebuilds the list returned by Skills.GetSkillList so the level skill comes first and each active
 * attribute sits directly above the skills it owns. It runs as a last-priority Harmony postfix.
 * First SkillManagerIntegration adds custom defs and AttributeMappingService rebuilds its skill
 * mapping. It then gathers every def from m_skills, adds leftovers from the vanilla list, and
 * sorts the result by SortKey. Missing m_skillData entries are created along the way, so reading
 * the list also fills in skill data.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using SkillsReworked.Bootstrap;
using SkillsReworked.Integration.SkillManager;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Progression;

namespace SkillsReworked.Patches.SkillSystem
{
    /// <summary>
    /// Sorts the skill list as the dialog expects. The level skill comes first, followed by the active attributes
    /// in their display order, each directly above the skills it controls. Unassigned skills follow the attribute
    /// blocks; deactivated attributes land at the end.
    /// </summary>
    [HarmonyPatch(typeof(Skills), nameof(Skills.GetSkillList))]
    public static class SkillsGetSkillListPatch
    {
        /// <summary>
        /// Injects SkillManager skill defs, builds the registered skill mapping, then rebuilds
        /// <paramref name="__result"/> from every def in <c>m_skills</c> (creating missing <c>m_skillData</c>
        /// entries) plus any remaining entries of the original list, sorted by <see cref="SortKey"/>.
        /// </summary>
        /// <param name="__instance">The <c>Skills</c> instance being read.</param>
        /// <param name="__result">The list returned by vanilla <c>GetSkillList</c>; replaced in place.</param>
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(Skills __instance, List<Skills.Skill> __result)
        {
            // Both checks return before anything is touched, so the vanilla list stays as it was.
            if (__instance == null || __result == null)
                return;

            // This runs before the mapping is built and before m_skills is read, so defs added
            // here are seen by both.
            SkillManagerIntegration.TryInjectCustomSkillDefs(__instance);
            // SortKey reads this mapping, so it has to be current before sorting.
            AttributeMappingService.BuildRegisteredSkills(__instance);

            var sorted = new List<Skills.Skill>();
            var seen = new HashSet<Skills.SkillType>();

            // 1) Every def the Skills component knows, in registration order.
            var skillData = __instance.m_skillData;
            if (__instance.m_skills != null)
            {
                foreach (var def in __instance.m_skills)
                {
                    if (def == null)
                        continue;

                    var type = def.m_skill;
                    if (type == Skills.SkillType.None || type == Skills.SkillType.All)
                        continue;
                    // seen drops duplicate defs and later stops step 2 from adding a skill a
                    // second time.
                    if (!seen.Add(type))
                        continue;

                    Skills.Skill real = null;
                    // When m_skillData exists but lacks the type, a new entry is stored in it.
                    // When m_skillData is null, real stays null, and the fallback below builds a
                    // skill that is listed but never stored.
                    if (skillData != null && !skillData.TryGetValue(type, out real))
                    {
                        real = new Skills.Skill(def); // create missing skill data entry
                        skillData[type] = real;
                    }

                    if (real == null)
                        real = new Skills.Skill(def);

                    sorted.Add(real);
                }
            }

            // 2) Skills that are in the original list, but not among the defs above
            foreach (var s in __result)
            {
                if (s?.m_info == null)
                    continue;
                var type = s.m_info.m_skill;
                // Only types not collected in step 1 get through, so each skill type appears once.
                if (!seen.Add(type))
                    continue;
                sorted.Add(s);
            }

            sorted.Sort((Skills.Skill a, Skills.Skill b) =>
            {
                // Entries without m_info compare equal to everything and have no defined place.
                if (a?.m_info == null || b?.m_info == null)
                    return 0;
                var x = a.m_info.m_skill;
                var y = b.m_info.m_skill;
                var compare = SortKey(x).CompareTo(SortKey(y));
                // Ties, such as two skills of one attribute or two unassigned skills, fall back to
                // the SkillType enum value, which gives the same order on every call.
                return compare != 0 ? compare : x.CompareTo(y);
            });
            // __result is not a ref parameter, so the caller only sees the new order if the same
            // list object is refilled.
            __result.Clear();
            __result.AddRange(sorted);
        }

        /// <summary>
        /// Ranks a skill type: 0 for the level skill, attribute × 10 + 10 for an active attribute,
        /// one more for each skill it owns, 100 for unassigned skills and 200 for deactivated
        /// attributes. For an attribute with enum value 2, the attribute gets 30 and its skills get
        /// 31, so they follow it directly and come ahead of attribute 3 at 40.
        /// </summary>
        private static int SortKey(Skills.SkillType type)
        {
            if (type == SkillsReworkedPlugin.LevelSkillType)
                return 0; // Level always on top
            if (AttributeRegistry.TryGetAttribute(type, out var attribute))
                return AttributeMappingService.IsActive(attribute) ? (int)attribute * 10 + 10 : 200; // active attributes in display order, deactivated ones at the end
            if (AttributeMappingService.TryGetAttributeFor(type, out var ownerAttribute))
                return (int)ownerAttribute * 10 + 11;
            return 100; // still unassigned
        }
    }
}
