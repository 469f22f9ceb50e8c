/*
 * Keeps the prestige rank and an attributes-migration flag as non-negative integers in the
 * player's custom data through PlayerCustomDataStore. The migration flag is written as 1 and
 * counts as set whenever the stored value is positive. Rank changes go through SetPrestigeRank,
 * which clamps the rank and then raises OnPrestigeChanged.
 */
using System;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Progression;
using UnityEngine;

namespace SkillsReworked.Persistence
{
    /// <summary>
    /// The mod's per-character durable progression state: the prestige rank and the one-shot
    /// attribute migration marker.
    /// </summary>
    public static class PlayerProgressionStore
    {
        /// <summary>
        /// Raised after <see cref="SetPrestigeRank" /> has stored the rank.
        /// </summary>
        public static event System.Action<Player> OnPrestigeChanged;

        public static bool IsMigratedToAttributes(Player player)
        {
            return PlayerCustomDataStore.GetNonNegativeInt(player, PlayerCustomDataKeys.AttributesMigrated) > 0;
        }

        public static void MarkMigratedToAttributes(Player player)
        {
            PlayerCustomDataStore.SetNonNegativeInt(player, PlayerCustomDataKeys.AttributesMigrated, 1);
        }

        public static int GetPrestigeRank(Player player)
        {
            return PlayerCustomDataStore.GetNonNegativeInt(player, PlayerCustomDataKeys.PrestigeRank);
        }

        public static void SetPrestigeRank(Player player, int newRank)
        {
            if (player == null)
            {
                return;
            }

            // The rank is clamped to between 0 and MaxPrestigeRank. For example, with a cap of 5,
            // a rank of 4 plus 3 is stored as 5. The event fires even when the stored value does
            // not change.
            PlayerCustomDataStore.SetNonNegativeInt(player, PlayerCustomDataKeys.PrestigeRank, Mathf.Clamp(newRank, 0, AttributePointService.MaxPrestigeRank));
            OnPrestigeChanged?.Invoke(player);
        }

        public static void AddPrestigeRank(Player player, int amount)
        {
            // A zero amount returns early, so no event is raised. A negative amount lowers the
            // rank but never below 0.
            if (player == null || amount == 0)
            {
                return;
            }

            SetPrestigeRank(player, GetPrestigeRank(player) + amount);
        }
    }
}
