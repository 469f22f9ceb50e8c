using UnityEngine;

namespace SkillsReworked.Systems.Rewards
{
    // ZDO-backed last-attacker record for creatures.
    internal static class KillCreditStore
    {
        private static readonly int LastAttackerKey = "SkillsReworked_lastAttacker".GetStableHashCode();
        private static readonly int LastAttackerAtKey = "SkillsReworked_lastAttackerAt".GetStableHashCode();

        /// <summary>
        /// Keeps the latest attacker and the network time of the hit on the victim's ZDO so credit
        /// survives changes of owner.
        /// </summary>
        public static void Store(Character victim, long attackerPeerId)
        {
            // The "everybody" id means no single attacker, so it is never recorded.
            if (attackerPeerId == ZNetView.Everybody) return;
            var zdo = victim?.m_nview?.GetZDO();
            if (zdo == null) return;

            zdo.Set(LastAttackerKey, attackerPeerId);
            zdo.Set(LastAttackerAtKey, CurrentTime());
        }

        /// <summary>
        /// Returns false when no attacker was stored or the last hit is older than maxAgeSeconds;
        /// whole seconds are compared.
        /// </summary>
        public static bool TryGet(Character victim, float maxAgeSeconds, out long attackerPeerId)
        {
            attackerPeerId = ZNetView.Everybody;
            var zdo = victim?.m_nview?.GetZDO();
            if (zdo == null) return false;

            long id = zdo.GetLong(LastAttackerKey, 0L);
            if (id == ZNetView.Everybody) return false;

            long lastAt = zdo.GetLong(LastAttackerAtKey, 0L);
            if (CurrentTime() - lastAt > (long)maxAgeSeconds) return false;

            attackerPeerId = id;
            return true;
        }

        private static long CurrentTime()
        {
            // With no network instance the time is 0, so stored times and age checks fall back to
            // 0.
            return ZNet.instance != null ? (long)ZNet.instance.GetTimeSeconds() : 0L;
        }
    }
}
