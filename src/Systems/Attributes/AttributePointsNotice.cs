using SkillsReworked.Persistence;

namespace SkillsReworked.Systems.Attributes
{
    /// <summary>
    /// "You have new Attribute Points" — the per-character notice.
    ///
    /// The count of points the player has acknowledged is stored per character and compared
    /// against the live total, so there is no firing site to keep in step.
    /// </summary>
    public static class AttributePointsNotice
    {
        /// <summary>True when the total has grown past what the player has acknowledged.</summary>
        public static bool HasNew(Player player)
        {
            if (!player)
            {
                return false;
            }

            var total = AttributePointService.GetTotalPoints(player);
            var seen = PlayerCustomDataStore.GetNonNegativeInt(player, PlayerCustomDataKeys.SeenAttributePoints);

            // Lowering the stored count to the new total means points regained later are reported
            // as new again.
            if (total < seen) // a reset can shrink the earned total below what was seen
            {
                PlayerCustomDataStore.SetNonNegativeInt(player, PlayerCustomDataKeys.SeenAttributePoints, total);
                return false;
            }

            return total > seen;
        }

        public static void MarkSeen(Player player)
        {
            if (!player)
            {
                return;
            }

            // The current total is stored, not the available points, so spending points does not
            // raise the notice again.
            PlayerCustomDataStore.SetNonNegativeInt(
                player,
                PlayerCustomDataKeys.SeenAttributePoints,
                AttributePointService.GetTotalPoints(player));
        }
    }
}
