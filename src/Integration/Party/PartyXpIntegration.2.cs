using SkillsReworked.Bootstrap;
using SkillsReworked.Integration.Groups;
using SkillsReworked.Integration.SocialSystem;
using SkillsReworked.Systems.Rewards;
using UnityEngine;

namespace SkillsReworked.Integration.Party;

/// <summary>
/// Shares kill XP with a party: when a party or group member kills something, nearby members
/// get a <see cref="ModConfig.PartyShareFactor"/> cut of the award.
/// </summary>
internal static class PartyXpIntegration
{
    /// <summary>
    /// Awards the local player a share of the killer's XP when both are in the same party or group
    /// and within <see cref="ModConfig.PartyShareRadius"/> of each other.
    /// </summary>
    public static void TryAwardPartyShare(
        Player localPlayer,
        long killerPeerId,
        Heightmap.Biome biome,
        float xp)
    {
        // Everybody as killer means no credited killer, so there is no one to share with.
        if (!localPlayer || xp <= 0f || killerPeerId == ZNetView.Everybody)
            return;

        float radius = ModConfig.PartyShareRadius;
        // Clamped so a share never exceeds the killer's own award.
        float factor = Mathf.Clamp01(ModConfig.PartyShareFactor);

        if (radius <= 0f || factor <= 0f)
            return;

        Player killer = FindPlayerByPeerId(killerPeerId);

        if (!killer || killer == localPlayer)
            return;

        // Squared distances avoid a square root; example: radius 30 compares against 900.
        if ((localPlayer.transform.position - killer.transform.position).sqrMagnitude > radius * radius)
            return;

        // Either membership is enough: a SocialSystem party or a Groups group.
        if (!SocialSystemParty.AreInSameParty(localPlayer, killer) &&
            !GroupsParty.AreInSameGroup(localPlayer, killer))
            return;

        KillRewardFlow.AwardXp(localPlayer, biome, xp * factor);
    }

    private static Player FindPlayerByPeerId(long peerId)
    {
        foreach (Player player in Player.GetAllPlayers())
        {
            ZDO zdo = player != null && player.m_nview != null ? player.m_nview.GetZDO() : null;

            // The owner of a player's ZDO is that player's peer id, which is what the kill RPC
            // carries.
            if (zdo != null && zdo.GetOwner() == peerId)
                return player;
        }

        return null;
    }
}
