/*
 * Pays kill XP. The creature's owner announces each death to every peer with a routed RPC; each
 * client then pays its own local player: the killer gets the XP (bosses with the boss multiplier,
 * by the "first kill only" setting once per player and boss), anyone else may get a party share.
 * A boss that no player is credited with is announced to everybody, so every client is paid.
 */
using SkillsReworked.Bootstrap;
using SkillsReworked.Integration.Party;
using SkillsReworked.Persistence;
using SkillsReworked.Systems.Progression;
using UnityEngine;

namespace SkillsReworked.Systems.Rewards;

internal static class KillRewardFlow
{
    public const string CharacterDiedRpc = "SkillsReworked_RPC_CharacterDied";

    public static void AnnounceDeath(Character victim, long killerPeerId, float rawXp, Heightmap.Biome biome, string defeatKey, bool boss)
    {
        if (victim == null || ZRoutedRpc.instance == null) return;
        ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, CharacterDiedRpc,
            killerPeerId, rawXp, (int)biome, defeatKey ?? string.Empty, boss, victim.transform.position);
    }

    public static void RPC_OnCharacterDied(long sender, long killer, float xp, int biome, string defeatKey, bool boss, Vector3 pos)
    {
        Player local = Player.m_localPlayer;
        if (!local || xp <= 0f) return;

        ZDO zdo = local.m_nview != null ? local.m_nview.GetZDO() : null;
        bool isKiller = killer == ZNetView.Everybody || zdo != null && zdo.GetOwner() == killer;
        if (!isKiller)
        {
            PartyXpIntegration.TryAwardPartyShare(local, killer, (Heightmap.Biome)biome, xp);
            return;
        }

        if (boss) xp = ApplyBossXp(local, defeatKey, xp);
        AwardXp(local, (Heightmap.Biome)biome, xp);
    }

    /// <summary>Scales the XP by the player's Level against the biome and raises the Level skill.</summary>
    public static void AwardXp(Player player, Heightmap.Biome biome, float xp)
    {
        float scaled = LevelXpCalculator.ApplyLevelScaling(player, biome, xp);
        if (scaled > 0f) player.RaiseSkill(SkillsReworkedPlugin.LevelSkillType, scaled);
    }

    /// <summary>
    /// The multiplier is paid on every kill, or with "first kill only" on the player's first
    /// credited kill of that boss, remembered in the player's own data, not the world's keys.
    /// </summary>
    private static float ApplyBossXp(Player player, string defeatKey, float xp)
    {
        if (!ModConfig.BossXpMultiplierFirstKillOnly) return KillXpCalculator.ApplyBossMultiplier(xp);

        string key = PlayerCustomDataKeys.BossXpPaidPrefix + defeatKey;
        if (PlayerCustomDataStore.HasKey(player, key)) return xp;
        PlayerCustomDataStore.SetInt(player, key, 1);
        return KillXpCalculator.ApplyBossMultiplier(xp);
    }
}
