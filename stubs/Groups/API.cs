// Stand-in for the Groups add-on's API: the local client's group, as a list of its members.
// The host fills it, as the Groups window would when players join a group.
using System.Collections.Generic;

namespace Groups
{
    public class PlayerReference
    {
        public string name;
    }

    public static class API
    {
        public static readonly List<PlayerReference> Members = new List<PlayerReference>();

        public static List<PlayerReference> GroupPlayers() => new List<PlayerReference>(Members);
    }
}
