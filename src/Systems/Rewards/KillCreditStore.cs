/*
 * Records the peer id and the network time in seconds of the last player hit, and reads the record
 * back only while it is younger than the caller's limit. Because the data is kept on the ZDO, it
 * travels with the monster rather than living in a local table.
 */
using UnityEngine;

namespace SkillsReworked.Systems.Rewards;

/// <summary>
/// Remembers which player last hit a monster, on the monster's own ZDO.
/// </summary>
internal static class KillCreditStore
{
    private static readonly int LastAttackerKey = "SkillsReworked_lastAttacker".GetStableHashCode();
    private static readonly int LastAttackerAtKey = "SkillsReworked_lastAttackerAt".GetStableHashCode();

    public static void Store(Character victim, long attackerPeerId)
    {
        // Hits that carry no single attacker are not recorded, and any earlier credit stays in
        // place.
        if (attackerPeerId == ZNetView.Everybody)
            return;

        ZDO zdo = victim?.m_nview?.GetZDO();
        if (zdo == null)
            return;

        zdo.Set(LastAttackerKey, attackerPeerId);
        zdo.Set(LastAttackerAtKey, CurrentTime());
    }

    /// <param name="maxAgeSeconds">Longer-lived monsters should not pay out for a shot taken hours ago.</param>
    public static bool TryGet(Character victim, float maxAgeSeconds, out long attackerPeerId)
    {
        attackerPeerId = ZNetView.Everybody;

        ZDO zdo = victim?.m_nview?.GetZDO();
        if (zdo == null)
            return false;

        long peerId = zdo.GetLong(LastAttackerKey, 0L);
        if (peerId == ZNetView.Everybody)
            return false;

        long time = zdo.GetLong(LastAttackerAtKey, 0L);
        // Example: a hit stored at 100 s, checked at 250 s with a max age of 120, is 150 s old, so
        // no credit is given. maxAgeSeconds is cut down to whole seconds.
        if (CurrentTime() - time > (long)maxAgeSeconds)
            return false;

        attackerPeerId = peerId;
        return true;
    }

    /// <summary>
    /// Without a ZNet instance the time reads 0.
    /// </summary>
    private static long CurrentTime() => ZNet.instance != null ? (long)ZNet.instance.GetTimeSeconds() : 0L;
}
