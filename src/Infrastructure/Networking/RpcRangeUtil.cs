/*
 * Measures how far the local player stands from a point, for RPC handlers that act only on nearby
 * recipients.
 */
using UnityEngine;

namespace SkillsReworked.Infrastructure.Networking
{
    /// <summary>
    /// Positional range filter for RPC handlers: checks whether the recipient is close enough to an origin.
    /// </summary>
    internal static class RpcRangeUtil
    {
        /// <summary>
        /// Whether the local player is within <paramref name="radius"/> of <paramref name="origin"/>.
        /// A radius of zero or less always yields false.
        /// </summary>
        internal static bool IsLocalPlayerWithinRange(Vector3 origin, float radius)
        {
            if (radius <= 0f) return false;
            var local = Player.m_localPlayer;
            if (!local) return false;
            // Compares squared lengths: radius 10 accepts a squared distance up to 100, so a
            // player exactly 10 units away still counts.
            return (local.transform.position - origin).sqrMagnitude <= radius * radius;
        }
    }
}
