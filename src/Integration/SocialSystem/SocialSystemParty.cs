/*
 * Decides whether two players share a SocialSystem party by comparing the int stored under a fixed
 * key on each player's ZDO.
 */
using UnityEngine;

namespace SkillsReworked.Integration.SocialSystem
{
    /// <summary>
    /// Reads the party id stored as an int on the player's ZDO (0 = none), so it is visible on every client.
    /// </summary>
    internal static class SocialSystemParty
    {
        public const string PartyIdKey = "SocialSystem_PartyId";
        /// <summary>
        /// Hashed once, since every lookup uses the same key.
        /// </summary>
        private static readonly int PartyIdHash = PartyIdKey.GetStableHashCode();

        public static bool AreInSameParty(Player a, Player b)
        {
            // Both players need a nonzero id, so two players without a party never count as being
            // together.
            return TryGetPartyId(a, out var idA) && TryGetPartyId(b, out var idB) && idA == idB;
        }

        private static bool TryGetPartyId(Player player, out int partyId)
        {
            partyId = 0;
            var zdo = player != null && player.m_nview != null ? player.m_nview.GetZDO() : null;
            // Returns false when the player, view or ZDO is missing, when the key is absent, or
            // when the id is 0.
            return zdo != null && zdo.GetInt(PartyIdHash, out partyId) && partyId != 0;
        }
    }
}
