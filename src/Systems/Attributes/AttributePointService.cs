using SkillsReworked.Bootstrap;
using SkillsReworked.Persistence;
using SkillsReworked.Systems.Progression;
using UnityEngine;

namespace SkillsReworked.Systems.Attributes
{
    /// <summary>
    /// Attribute Points arithmetic. Points are earned per level, plus milestone points every
    /// configured number of levels (raised by prestige rank), capped at what the active
    /// attributes can absorb.
    /// </summary>
    public static class AttributePointService
    {
        /// <summary>
        /// The hard cap on earned points: 100 per active attribute.
        /// </summary>
        public static int MaxSpendablePoints => AttributeMappingService.ActiveCount * AttributeRegistry.MaxLevel;

        /// <summary>
        /// The prestige rank at which the points earned at level 100 reach
        /// <see cref="MaxSpendablePoints"/>. <see cref="int.MaxValue"/> when level grants alone
        /// already reach the cap or prestige adds no milestone points.
        /// </summary>
        public static int MaxPrestigeRank
        {
            get
            {
                const int maxLevel = 100;
                // Interval is floored at 1 to avoid division by zero; for example, an interval of
                // 10 gives 10 milestones at level 100.
                var intervals = maxLevel / Mathf.Max(1, ModConfig.MilestoneInterval);
                var gainedAtMax = maxLevel * Mathf.Max(0, ModConfig.AttributePointsPerLevel)
                                  + intervals * Mathf.Max(0, ModConfig.MilestonePoints);

                // A negative base is offset by prestige first, as GetTotalPoints counts it.
                var remaining = MaxSpendablePoints - gainedAtMax - intervals * Mathf.Min(0, ModConfig.MilestonePoints);
                var perRankAtMax = intervals * Mathf.Max(0, ModConfig.PrestigeMilestonePoints);
                // Ceiling division picks the first rank that reaches the cap; for example,
                // remaining 250 with 100 per rank gives rank 3.
                return gainedAtMax >= MaxSpendablePoints || perRankAtMax <= 0
                    ? int.MaxValue
                    : (remaining + perRankAtMax - 1) / perRankAtMax;
            }
        }

        /// <summary>True when <see cref="MaxPrestigeRank"/> is a finite rank.</summary>
        public static bool PrestigeAddsPoints => MaxPrestigeRank != int.MaxValue;

        /// <summary>
        /// Total attribute points a player has earned: points per level, plus milestone points
        /// (raised by prestige rank when prestige is enabled), clamped to the cap.
        /// </summary>
        public static int GetTotalPoints(Player player)
        {
            if (!player)
            {
                return 0;
            }

            // Milestones are derived from the level, not stored, so a lowered level also loses the
            // milestones above it.
            var level = Mathf.Max(0, LevelSkillService.GetLevel(player));
            var levelUpPoints = level * Mathf.Max(0, ModConfig.AttributePointsPerLevel);

            // Negative base milestone points are not clamped until the sum with the prestige bonus
            // is taken, so prestige can offset a negative base.
            var pointsPerMilestone = ModConfig.MilestonePoints;
            if (ModConfig.PrestigeEnabled)
            {
                pointsPerMilestone += PlayerProgressionStore.GetPrestigeRank(player)
                                      * ModConfig.PrestigeMilestonePoints;
            }

            // Milestones are projected from the current level, so a lowered level also lowers
            // the milestone points counted.
            var milestones = level / Mathf.Max(1, ModConfig.MilestoneInterval);
            var milestonePoints = milestones * Mathf.Max(0, pointsPerMilestone);

            // The clamp ties the total to the active slot count; with 3 active slots the total
            // never exceeds 300 even at high prestige.
            return Mathf.Clamp(levelUpPoints + milestonePoints, 0, MaxSpendablePoints);
        }

        public static int GetSpentPoints(Player player)
        {
            var skills = player ? player.GetSkills() : null;
            if (skills == null)
            {
                return 0;
            }

            // Every allocated point advances its attribute skill by one level, so the sum is
            // just the attribute skill levels.
            var spent = 0;
            foreach (var attribute in AttributeRegistry.All)
            {
                // Every attribute is summed, inactive ones included, so points already spent stay
                // counted after a slot is emptied.
                spent += GetAttributeLevel(skills, attribute);
            }

            return spent;
        }

        public static int GetAvailablePoints(Player player)
        {
            return Mathf.Max(0, GetTotalPoints(player) - GetSpentPoints(player));
        }

        public static int GetAttributeLevel(Skills skills, AttributeId attribute)
        {
            if (skills == null)
            {
                return 0;
            }

            return skills.m_skillData.TryGetValue(AttributeRegistry.GetSkillType(attribute), out var skill)
                ? Mathf.Clamp(Mathf.FloorToInt(skill.m_level), 0, AttributeRegistry.MaxLevel)
                : 0;
        }
    }
}
