using HarmonyLib;
using SkillsReworked.Systems.Progression;
using SkillsReworked.Systems.Rewards;
using UnityEngine;

namespace SkillsReworked.Patches.Characters;

[HarmonyPatch(typeof(Character), nameof(Character.OnDeath))]
public static class CharacterOnDeathPatch
{
    [HarmonyPrefix]
    private static void Prefix(Character __instance, HitData ___m_lastHit)
    {
        if (!__instance || !__instance.m_nview)
            return;
        // Only the owning peer announces the death, so each kill is reported once.
        if (!__instance.m_nview.IsOwner())
            return;
        
        string defeatKey = __instance.m_defeatSetGlobalKey ?? string.Empty;
        bool boss = __instance.m_boss;
        // Everybody means no killer; PartyXpIntegration skips sharing for it.
        long killerPeer = ZNetView.Everybody;
        float xp = 0f;

        if (!__instance.IsPlayer() && !__instance.IsTamed() && __instance.m_faction != Character.Faction.Players)
        {
            bool hasCredit = KillCreditResolver.TryResolveKillerPeerId(__instance, ___m_lastHit, out killerPeer);

            // Bosses always give XP, even when no killer is resolved.
            if (hasCredit | boss)
            {
                xp = KillXpCalculator.CalculateRawXp(__instance.GetMaxHealth());
            }
        }

        KillRewardFlow.AnnounceDeath(
            __instance,
            killerPeer,
            xp,
            LevelXpCalculator.GetMobBiome(__instance),
            defeatKey,
            boss);
    }
}
