using System.Runtime.CompilerServices;

namespace SkillsReworked.Systems.Rewards;

/// <summary>
/// Remembers, per creature, the last player that damaged it. Entries go away with the creature.
/// </summary>
internal static class LastPlayerDamageTracker
{
    private static readonly ConditionalWeakTable<Character, Player> LastPlayer = new();

    public static void Store(Character victim, Player player)
    {
        if (victim == null || player == null) return;
        LastPlayer.AddOrUpdate(victim, player);
    }
}
