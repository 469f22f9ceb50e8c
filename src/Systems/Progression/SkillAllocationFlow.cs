/*
 * Applies a batch of skill point allocations in two phases. A planning pass trims each request to
 * the points still unplanned and to the room left under the current skill cap. The total is then
 * spent through SkillPointService.TrySpendPoints, and only if that succeeds are the planned levels
 * added to the skills. A failed spend leaves every skill untouched. The result reports the points
 * available beforehand and the points actually spent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SkillsReworked.Systems.Progression
{
    public static class SkillAllocationFlow
    {
        public struct SkillPointAllocation
        {
            public Skills.SkillType SkillType;
            public int Points;
        }

        private struct PlannedAllocation
        {
            public Skills.Skill Skill;
            public int Points;
        }

        public struct SkillAllocationResult
        {
            public int AvailableBefore;
            public int EffectiveSpent;
            /// <summary>
            /// Changed is true only when at least one point was actually applied.
            /// </summary>
            public bool Changed => EffectiveSpent > 0;
        }

        public static SkillAllocationResult Apply(
            Player player,
            IList<SkillPointAllocation> allocations)
        {
            var result = new SkillAllocationResult();

            if (player == null || allocations == null || allocations.Count == 0)
                return result;

            var skills = player.GetSkills();
            if (skills == null)
                return result;

            var available = SkillPointService.GetAvailablePoints(player);
            result.AvailableBefore = available;
            // AvailableBefore is still filled in when the method returns early here.
            if (available <= 0)
                return result;

            var skillCap = SkillCapPolicy.GetCurrentSkillCap(player);

            var remainingPoints = available;
            var effectiveSpent = 0;
            var plannedAllocations = new List<PlannedAllocation>();

            foreach (var allocation in allocations)
            {
                // Entries are handled in list order, so earlier requests use up points before
                // later ones. Once no points remain, the rest are skipped.
                if (allocation.Points <= 0 || remainingPoints <= 0)
                    continue;

                var skill = skills.GetSkill(allocation.SkillType);
                if (skill == null || skill.m_level >= skillCap)
                    continue;

                // For example, with a cap of 50, a level of 45, a request of 10 and 8 points
                // remaining, allowedByCap is 5 and effectivePoints is min(10, min(8, 5)) = 5.
                var allowedByCap = Mathf.Max(0, Mathf.CeilToInt(skillCap - skill.m_level));
                var effectivePoints = Mathf.Min(allocation.Points,
                    Mathf.Min(remainingPoints, allowedByCap));

                if (effectivePoints <= 0)
                    continue;

                plannedAllocations.Add(new PlannedAllocation
                {
                    Skill = skill,
                    Points = effectivePoints
                });
                remainingPoints -= effectivePoints;
                effectiveSpent += effectivePoints;
            }

            if (effectiveSpent <= 0)
                return result;

            // The points are spent before any skill changes, so a failure here returns with no
            // level changed and EffectiveSpent still zero.
            if (!SkillPointService.TrySpendPoints(player, effectiveSpent))
            {
                Jotunn.Logger.LogWarning(
                    $"[SkillsReworked] TrySpendPoints({effectiveSpent}) failed before applying queued allocations.");
                return result;
            }

            foreach (var plannedAllocation in plannedAllocations)
            {
                plannedAllocation.Skill.m_level += plannedAllocation.Points;
                // The accumulator is reset, so any partial progress toward the next level is
                // dropped when points are added.
                plannedAllocation.Skill.m_accumulator = 0f;
            }

            result.EffectiveSpent = effectiveSpent;
            return result;
        }
    }
}
