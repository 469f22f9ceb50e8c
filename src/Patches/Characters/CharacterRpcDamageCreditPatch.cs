/*
 * Runs after the owner handles a damage RPC and stores the attacking peer with KillCreditStore,
 * which the death hook uses to credit the kill.
 */
using HarmonyLib;
using SkillsReworked.Systems.Rewards;

namespace SkillsReworked.Patches.Characters
{
    /// <summary>
    /// Records the attacker's peer whenever the mob's owner receives <see cref="Character.RPC_Damage"/>,
    /// so the kill can be credited when the mob dies.
    /// </summary>
    [HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage))]
    internal static class CharacterRpcDamageCreditPatch
    {
        private static void Postfix(Character __instance, HitData hit)
        {
            if (__instance == null || hit == null)
                return;
            // Credit is never recorded for players or tamed creatures.
            if (__instance.IsPlayer() || __instance.IsTamed())
                return;
            // Only the owner stores credit, matching the owner-only death hook.
            if (!__instance.m_nview || !__instance.m_nview.IsOwner())
                return;
            if (!KillCreditResolver.TryResolveAttackerPeerId(hit, out var peerId))
                return;
            KillCreditStore.Store(__instance, peerId);
        }
    }
}
