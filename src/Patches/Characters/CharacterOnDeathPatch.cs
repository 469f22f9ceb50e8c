/*
 * On the owner of a dying character, works out which peer gets the kill and how much raw XP it is
 * worth. It hands both to KillRewardFlow.AnnounceDeath along with the mob's biome, defeat key and
 * boss flag. Every death is announced, even when no XP is due.
 */
using HarmonyLib;
using SkillsReworked.Systems.Progression;
using SkillsReworked.Systems.Rewards;

namespace SkillsReworked.Patches.Characters
{
    /// <summary>
    /// Death hook on the mob's owner: resolves the killer's peer and the raw kill XP, then announces the death
    /// together with the mob's biome and defeat key.
    /// </summary>
    [HarmonyPatch(typeof(Character), nameof(Character.OnDeath))]
    public static class CharacterOnDeathPatch
    {
        [HarmonyPrefix]
        private static void Prefix(Character __instance, HitData ___m_lastHit)
        {
            // Only the owning instance runs this, so each death is announced once.
            if (__instance == null || !__instance.m_nview)
                return;
            if (!__instance.m_nview.IsOwner())
                return;

            var defeatKey = __instance.m_defeatSetGlobalKey ?? string.Empty;
            var boss = __instance.m_boss;

            // Everybody stands for no killer when credit cannot be resolved.
            var killerPeerId = ZNetView.Everybody;
            float rawXp = 0f;
            // Players, tamed creatures and player-faction characters keep zero XP.
            if (!__instance.IsPlayer()
                && !__instance.IsTamed()
                && __instance.m_faction != Character.Faction.Players)
            {
                var resolved = KillCreditResolver.TryResolveKillerPeerId(
                    __instance, ___m_lastHit, out killerPeerId);
                // A boss yields XP even when no killer peer is found. The XP scales with the mob's
                // max health.
                if (resolved || boss)
                    rawXp = KillXpCalculator.CalculateRawXp(__instance.GetMaxHealth());
            }

            KillRewardFlow.AnnounceDeath(
                __instance, killerPeerId, rawXp,
                LevelXpCalculator.GetMobBiome(__instance), defeatKey, boss);
        }
    }
}
