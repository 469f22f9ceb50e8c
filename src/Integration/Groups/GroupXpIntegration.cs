/*
 * Shares a killer's level XP with nearby groupmates. The killing player's own client checks the
 * connection, the positive award, name and view ownership, and the configured radius and factor.
 * It then broadcasts an RPC to everybody through its player's network view. Each receiving client
 * ignores the message if it is the killer, if it is out of radius, or if both players are not in
 * the same group. Otherwise it scales the XP by the share factor and by level scaling for the
 * biome, and raises the local level skill.
 */
using System.Linq;
using Jotunn;
using Jotunn.Managers;
using SkillsReworked.Bootstrap;
using SkillsReworked.Infrastructure.Networking;
using SkillsReworked.Systems.Progression;
using UnityEngine;

namespace SkillsReworked.Integration.Groups
{
    internal static class GroupXpIntegration
    {
        internal const string GroupShareRpcName = "SkillsReworked_RPC_GroupShareLevelXp";

        internal static void TryBroadcastGroupShareFromKiller(string killerName, Vector3 killerPos, float killerAwardedXp, int biomeInt)
        {
            if (ZNet.instance == null) return;

            // Proceeds only while connected as a client or when running as the server.
            if (ZNet.GetConnectionStatus() != ZNet.ConnectionStatus.Connected && !ZNet.m_isServer)
                return;

            if (killerAwardedXp <= 0f)
                return;

            var localPlayer = Player.m_localPlayer;
            if (!localPlayer)
                return;

            // Only the client whose local player is the named killer sends, so other clients never
            // rebroadcast.
            if (localPlayer.GetPlayerName() != killerName)
                return;

            if (!localPlayer.m_nview || !localPlayer.m_nview.IsOwner())
                return;

            var radius = ModConfig.PartyShareRadius;
            var factor = Mathf.Clamp01(ModConfig.PartyShareFactor);
            if (radius <= 0f || factor <= 0f) return;

            // The biome travels as an int, and the argument order must match the handler's string,
            // Vector3, float, int signature.
            localPlayer.m_nview.InvokeRPC(ZNetView.Everybody, GroupShareRpcName, killerName, killerPos, killerAwardedXp, biomeInt);
        }

        internal static void RPC_AwardGroupShare(long sender, string killerName, Vector3 killerPos, float killerAwardedXp, int biomeInt)
        {
            // Ignore if the killer's award was zero/negative
            if (killerAwardedXp <= 0f) return;

            var localPlayer = Player.m_localPlayer;
            if (!localPlayer) return;

            var localName = localPlayer.GetPlayerName();
            // The broadcast also reaches the killer, who already received the full award.
            if (localName == killerName) return;

            var radius = ModConfig.PartyShareRadius;
            if (radius <= 0f) return;

            var factor = Mathf.Clamp01(ModConfig.PartyShareFactor);
            if (factor <= 0f) return;

            // Cheap locality check first
            if (!RpcRangeUtil.IsLocalPlayerWithinRange(killerPos, radius)) return;

            // Only groupmates should receive it
            var groupMembers = global::Groups.API.GroupPlayers();
            if (groupMembers == null || groupMembers.Count == 0) return;

            // Group membership is matched by player name, for both the receiver and the killer.
            var amInSameGroup = groupMembers.Any(p => p.name == localName);
            var killerInSameGroup = groupMembers.Any(p => p.name == killerName);
            if (!amInSameGroup || !killerInSameGroup) return;

            // For example, a killer award of 100 with factor 0.5 gives 50 before level scaling.
            var sharedXp = killerAwardedXp * factor;
            if (sharedXp <= 0f) return;

            var biome = (Heightmap.Biome)biomeInt;
            sharedXp = LevelXpCalculator.ApplyLevelScaling(localPlayer, biome, sharedXp);
            if (sharedXp <= 0f) return;

            localPlayer.RaiseSkill(SkillsReworked.Bootstrap.SkillsReworkedPlugin.LevelSkillType, sharedXp);

            Jotunn.Logger.LogInfo(
                $"[{localName}] near killer {killerName} -> +{sharedXp} Level XP (group share, killerXp={killerAwardedXp}, factor={factor}, biome={biome})");
        }
    }
}
