using HarmonyLib;
using SkillsReworked.Systems.Rewards;
using UnityEngine;

namespace SkillsReworked.Patches.Characters;

/// <summary>
/// Remembers the peer that last dealt damage, so the kill can be credited even when the hit attribution in <see cref="Character.OnDeath"/> is empty.
/// </summary>
[HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage))]
internal static class CharacterRpcDamageCreditPatch
{
    /// <summary>
    /// Postfix on Character.RPC_Damage: after damage is applied, resolves the attacker and stores the peer id as the kill credit.
    /// </summary>
    private static void Postfix(Character __instance, HitData hit)
    {
        if (!__instance || hit == null)
            return;

        if (__instance.IsPlayer() || __instance.IsTamed())
            return;

        // Credit is stored only on the owner, the same peer that later resolves it in OnDeath.
        if (!__instance.m_nview || !__instance.m_nview.IsOwner())
            return;

        if (!KillCreditResolver.TryResolveAttackerPeerId(hit, out long peer))
        {
            return;
        }

        KillCreditStore.Store(__instance, peer);
    }
}
