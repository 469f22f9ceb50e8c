/*
 * Gives the local player a share of another player's kill XP. The killer is looked up among loaded
 * players by ZDO owner. The killer must be within PartyShareRadius and in the same SocialSystem
 * party or Groups group. The share is the XP multiplied by PartyShareFactor.
 */
using SkillsReworked.Systems.Rewards;
using UnityEngine;

namespace SkillsReworked.Integration.Party
{
    /// <summary>
    /// Shares a fraction of the kill XP with the local player when the killer is another player in the same
    /// party or group and within <see cref="SkillsReworked.Bootstrap.ModConfig.PartyShareRadius"/> of the local player.
    /// </summary>
    internal static class PartyXpIntegration
    {
        public static void TryAwardPartyShare(Player localPlayer, long killerPeerId, Heightmap.Biome biome, float xp)
        {
            // No XP, or no known killer, means no share.
            if (!localPlayer || xp <= 0f || killerPeerId == ZNetView.Everybody) return;

            var radius = Bootstrap.ModConfig.PartyShareRadius;
            var factor = Mathf.Clamp01(Bootstrap.ModConfig.PartyShareFactor);
            // A radius or factor of 0 turns sharing off.
            if (radius <= 0f || factor <= 0f) return;

            var killer = FindPlayerByPeerId(killerPeerId);
            if (!killer || killer == localPlayer) return;

            // Compares squared distances: with radius 30, a killer 31 units away gives 961, which
            // is more than 900, so there is no share.
            if ((localPlayer.transform.position - killer.transform.position).sqrMagnitude > radius * radius) return;

            if (!SocialSystem.SocialSystemParty.AreInSameParty(localPlayer, killer)
                && !Groups.GroupsParty.AreInSameGroup(localPlayer, killer))
                return;

            // With 100 XP and a factor of 0.25, the local player receives 25.
            KillRewardFlow.AwardXp(localPlayer, biome, xp * factor);
        }

        private static Player FindPlayerByPeerId(long peerId)
        {
            foreach (var player in Player.GetAllPlayers())
            {
                var zdo = player != null && player.m_nview != null ? player.m_nview.GetZDO() : null;
                // Returns the first player whose ZDO is owned by that peer.
                if (zdo != null && zdo.GetOwner() == peerId)
                    return player;
            }
            return null;
        }
    }
}
