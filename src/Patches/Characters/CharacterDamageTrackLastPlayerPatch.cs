/*
 * A Harmony postfix on Character.Damage that runs on the owning client for non-player, untamed
 * creatures. It resolves which player gets credit for the hit and records that player as the
 * creature's last player damager.
 */
using HarmonyLib;

namespace SkillsReworked.Patches.Characters
{
    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    internal static class CharacterDamageTrackLastPlayerPatch
    {
        private static void Postfix(Character __instance, HitData hit)
        {
            if (__instance == null || hit == null)
                return;

            // Only record on the authoritative instance
            if (__instance.IsPlayer() || __instance.IsTamed())
                return;

            // Only the owner of the network view records the hit, so non-owning clients that also
            // see it store nothing.
            if (!__instance.m_nview || !__instance.m_nview.IsOwner())
                return;

            if (!Systems.Rewards.KillCreditResolver.TryResolveKillerPlayer(hit, out var attackerPlayer) || attackerPlayer == null)
                return;

            Systems.Rewards.LastPlayerDamageTracker.Store(__instance, attackerPlayer);
        }
    }
}
