/*
 * Copies the local player's level and prestige rank into that player's networked ZDO under two
 * fixed hashed keys, so other clients can read them. Register must run once to hook the
 * level-change and prestige-change events. After that, each event rewrites both values, and only
 * the client that owns the ZDO writes.
 */
namespace SkillsReworked.Systems.Progression;

using SkillsReworked.Api;
using SkillsReworked.Persistence;
using UnityEngine;

/// <summary>Writes level and prestige to the local player's <see cref="ZDO"/> so other clients can read progression.</summary>
public static class ProgressionZdoSync
{
    private static readonly int LevelHash = "SkillsReworked_Level".GetStableHashCode();
    private static readonly int PrestigeHash = "SkillsReworked_Prestige".GetStableHashCode();

    public static void Register()
    {
        LevelProgressionService.OnLevelChanged += SyncLocalPlayer;
        PlayerProgressionStore.OnPrestigeChanged += Sync;
    }

    public static void SyncLocalPlayer()
    {
        Sync(Player.m_localPlayer);
    }

    /// <summary>
    /// Writes the progression to the local player's ZDO when this client owns it.
    /// A zero prestige rank is only written to clear a previously stored value.
    /// </summary>
    public static void Sync(Player player)
    {
        // Only the local player's own object is written. Calls that name a remote player return
        // without effect.
        if (player == null || player != Player.m_localPlayer || player.m_nview == null)
        {
            return;
        }

        ZDO zdo = player.m_nview.GetZDO();
        if (zdo == null || !zdo.IsOwner())
        {
            return;
        }

        zdo.Set(LevelHash, SkillsReworkedApi.GetLevel(player));

        int rank = SkillsReworkedApi.GetPrestigeLevel(player);
        // A player who never prestiged gets no prestige key. A zero is written only to clear an
        // earlier positive rank, so readers see either no key or the current rank.
        if (rank > 0)
        {
            zdo.Set(PrestigeHash, rank);
        }
        else if (zdo.GetInt(PrestigeHash, out int existing) && existing != 0)
        {
            zdo.Set(PrestigeHash, 0);
        }
    }
}
