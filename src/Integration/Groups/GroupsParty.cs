/*
 * Checks Groups membership through the local client's group list, which holds only the local
 * player's group.
 */
using Groups;
using System.Linq;

namespace SkillsReworked.Integration.Groups
{
    /// <summary>
    /// The group list comes from the local client's <c>Groups</c> API, so two players count as being in the
    /// same group when both names appear in the local player's group.
    /// </summary>
    internal static class GroupsParty
    {
        public static bool AreInSameGroup(Player a, Player b)
        {
            var group = API.GroupPlayers();
            if (group == null || group.Count == 0) return false;

            var nameA = a.GetPlayerName();
            var nameB = b.GetPlayerName();
            // Players are matched by exact display name.
            return group.Any(p => p.name == nameA) && group.Any(p => p.name == nameB);
        }
    }
}
