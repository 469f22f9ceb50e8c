using Groups;

namespace SkillsReworked.Integration.Groups;

/// <summary>
/// Group membership through the Groups mod's API: both players must be in the
/// group's player list returned by the API.
/// </summary>
internal static class GroupsParty
{
    public static bool AreInSameGroup(Player a, Player b)
    {
        var members = API.GroupPlayers();
        if (members == null || members.Count == 0)
            return false;

        string nameA = a.GetPlayerName();
        string nameB = b.GetPlayerName();

        // Matching is by display name, so players sharing a name are treated as the same member.
        return members.Exists(p => p.name == nameA) &&
               members.Exists(p => p.name == nameB);
    }
}
