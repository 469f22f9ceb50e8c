using System.Collections.Generic;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Migration;

namespace SkillsReworked.Systems.Attributes
{
    public static class AttributeAllocationFlow
    {
        public struct AttributePointAllocation
        {
            public AttributeId Attribute;
            public int Points;
        }

        public struct AllocationResult
        {
            public int AvailableBefore;
            public int EffectiveSpent;

            public bool Changed => EffectiveSpent > 0;
        }

        /// <summary>
        /// Points go to attributes in list order until the available points run out; each attribute
        /// stops at level 100.
        /// </summary>
        public static AllocationResult Apply(Player player, IList<AttributePointAllocation> allocations)
        {
            var result = new AllocationResult();
            // Nothing is spent while the migration gate is open.
            if (player == null || allocations == null || allocations.Count == 0 || MigrationService.IsPending)
                return result;

            var skills = player.GetSkills();
            if (skills == null) return result;

            int availablePoints = AttributePointService.GetAvailablePoints(player);
            result.AvailableBefore = availablePoints;

            foreach (var allocation in allocations)
            {
                if (allocation.Points <= 0 || availablePoints <= 0) continue;

                Skills.Skill skill = skills.GetSkill(AttributeRegistry.GetSkillType(allocation.Attribute));
                int currentLevel = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.FloorToInt(skill.m_level), 0, 100);
                // For example 10 requested with 8 available on a level 95 attribute spends 5.
                int effectivePoints = UnityEngine.Mathf.Min(
                    new[] { allocation.Points, availablePoints, 100 - currentLevel });

                if (effectivePoints <= 0) continue;

                skill.m_level = currentLevel + effectivePoints;
                // The partial progress is cleared because points buy whole levels only.
                skill.m_accumulator = 0f;
                availablePoints -= effectivePoints;
                result.EffectiveSpent += effectivePoints;
            }

            if (result.Changed)
                AttributeApplyService.Apply(player);

            return result;
        }
    }
}
