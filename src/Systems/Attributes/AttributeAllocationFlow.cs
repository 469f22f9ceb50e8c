/*
 * Spends unspent attribute points on an ordered list of requests by raising attribute skill levels
 * directly, one request at a time, from a shared running balance. Each request is cut to the
 * remaining balance and to the room left below 100. After the loop, AttributeApplyService runs
 * once to copy the new levels into the mapped skills, and only when at least one point was spent.
 */
namespace SkillsReworked.Systems.Attributes;

using System.Collections.Generic;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Migration;
using UnityEngine;

/// <summary>Validates an allocation plan in allocation order and performs one atomic
/// persistent/runtime update when at least one valid point was spent.</summary>
public static class AttributeAllocationFlow
{
    /// <summary>One pending attribute investment.</summary>
    public struct AttributePointAllocation
    {
        public AttributeId Attribute;
        public int Points;
    }

    /// <summary>The persistent outcome of a completed plan.</summary>
    public struct AllocationResult
    {
        public int AvailableBefore;
        public int EffectiveSpent;
        /// <summary>
        /// Changed is true only when at least one point was actually spent. Requests that were all
        /// cut to nothing leave it false.
        /// </summary>
        public bool Changed => EffectiveSpent > 0;
    }

    /// <summary>
    /// Applies an ordered plan against the player's current residual balance.
    /// Capacity is checked for each item independently; exhausted items are
    /// skipped while still-valid later items may proceed.
    /// </summary>
    public static AllocationResult Apply(Player player, IList<AttributePointAllocation> allocations)
    {
        AllocationResult result = default;
        // Nothing is spent while a migration dialog is waiting for the player's choice.
        if (player == null || allocations == null || allocations.Count == 0 || MigrationService.IsPending)
        {
            return result;
        }

        Skills skills = player.GetSkills();
        if (skills == null)
        {
            return result;
        }

        // The balance is read once and reduced locally, so later requests see what earlier ones
        // spent.
        int available = AttributePointService.GetAvailablePoints(player);
        result.AvailableBefore = available;

        foreach (AttributePointAllocation item in allocations)
        {
            if (item.Points <= 0 || available <= 0)
            {
                continue;
            }

            Skills.Skill skill = skills.GetSkill(AttributeRegistry.GetSkillType(item.Attribute));
            int currentLevel = Mathf.Clamp(Mathf.FloorToInt(skill.m_level), 0, AttributeRegistry.MaxLevel);
            // Example: with 5 available, a request of 3 for an attribute at 10 spends 3. A
            // following request of 4 for an attribute at 99 is cut to min(4, 2, 1) = 1, so 4
            // points are spent in total.
            int effective = Mathf.Min(item.Points, available);
            effective = Mathf.Min(effective, AttributeRegistry.MaxLevel - currentLevel);
            if (effective <= 0)
            {
                continue;
            }

            skill.m_level = currentLevel + effective;
            // Clearing the accumulator keeps the attribute on a whole level.
            skill.m_accumulator = 0f;
            available -= effective;
            result.EffectiveSpent += effective;
        }

        // Apply is skipped when nothing changed, so an empty or fully cut plan leaves the runtime
        // skills as they were.
        if (result.Changed)
        {
            AttributeApplyService.Apply(player);
        }

        return result;
    }
}
