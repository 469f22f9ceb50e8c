/*
 * Answers whether a player has beaten a given boss and counts how many of the listed vanilla
 * bosses they have beaten. Depending on ModConfig.UseGlobalBossKeys, it reads either the
 * world-wide global keys or the player's own unique keys.
 */
using SkillsReworked.Bootstrap;

namespace SkillsReworked.Systems.Progression;

/// <summary>
/// Boss defeat keys and the "defeated a boss" check.
/// </summary>
public static class BossProgressionService
{
    /// <summary>Vanilla boss defeat keys.</summary>
    public static readonly string[] DefeatKeys =
    {
        "defeated_eikthyr", "defeated_gdking", "defeated_bonemass", "defeated_dragon",
        "defeated_goblinking", "defeated_queen", "defeated_fader",
    };

    public static bool HasDefeated(Player player, string defeatKey)
    {
        if (player == null || string.IsNullOrEmpty(defeatKey))
            return false;

        // In global mode every player shares the world's result, and a missing ZoneSystem counts
        // as not defeated.
        if (ModConfig.UseGlobalBossKeys)
            return ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(defeatKey);

        return player.HaveUniqueKey(defeatKey);
    }

    /// <summary>How many vanilla bosses this player has put down.</summary>
    public static int GetDefeatedCount(Player player)
    {
        if (player == null)
            return 0;

        int count = 0;
        // Only keys in DefeatKeys are counted, so the result ranges from 0 to 7.
        foreach (string defeatKey in DefeatKeys)
        {
            if (HasDefeated(player, defeatKey))
                count++;
        }

        return count;
    }
}
