namespace SkillsReworked.Integration.SocialSystem;

/// <summary>
/// Reads party status from the party id stored in the player's ZDO.
/// </summary>
internal static class SocialSystemParty
{
    public const string PartyIdKey = "SocialSystem_PartyId";

    /// <summary>
    /// Hashed once; it must match the key SocialSystem writes to the ZDO.
    /// </summary>
    private static readonly int PartyIdHash = PartyIdKey.GetStableHashCode();

    public static bool AreInSameParty(Player a, Player b)
    {
        return TryGetPartyId(a, out int partyA) &&
               TryGetPartyId(b, out int partyB) &&
               partyA == partyB;
    }

    private static bool TryGetPartyId(Player player, out int partyId)
    {
        partyId = 0;
        ZDO zdo = player != null && player.m_nview != null ? player.m_nview.GetZDO() : null;

        // Party id 0 counts as no party, so two players both without a party never match.
        return zdo != null && zdo.GetInt(PartyIdHash, out partyId) && partyId != 0;
    }
}
