using UnityEngine;

namespace SkillsReworked.Infrastructure.Networking;

/// <summary>
/// Helpers for gating RPC or ZDO processing to the local player's proximity.
/// </summary>
internal static class RpcRangeUtil
{
    /// <summary>
    /// True when the local player exists and is within <paramref name="radius"/> of <paramref name="origin"/>.
    /// </summary>
    internal static bool IsLocalPlayerWithinRange(Vector3 origin, float radius)
    {
        // A zero or negative radius means out of range, never in range.
        if (radius <= 0f)
            return false;

        Player player = Player.m_localPlayer;
        if (!player)
            return false;

        return (player.transform.position - origin).sqrMagnitude <= radius * radius;
    }
}
