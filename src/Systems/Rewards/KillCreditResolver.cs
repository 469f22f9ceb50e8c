/*
 * Finds who gets the credit for a kill. A hit names its attacker; a player attacker is credited
 * under the peer id that owns its ZDO, the id space the kill RPC and the party share use. When the
 * last hit names no player, the last player hit stored on the victim counts while it is recent.
 */
namespace SkillsReworked.Systems.Rewards;

internal static class KillCreditResolver
{
    /// <summary>A stored player hit older than this earns no kill credit.</summary>
    private const float StoredCreditMaxAgeSeconds = 120f;

    public static bool TryResolveKillerPlayer(HitData hit, out Player player)
    {
        player = hit?.GetAttacker() as Player;
        return player != null;
    }

    public static bool TryResolveAttackerPeerId(HitData hit, out long peerId)
    {
        peerId = ZNetView.Everybody;
        ZDO zdo = TryResolveKillerPlayer(hit, out Player player) && player.m_nview != null ? player.m_nview.GetZDO() : null;
        if (zdo == null) return false;
        peerId = zdo.GetOwner();
        return peerId != ZNetView.Everybody;
    }

    public static bool TryResolveKillerPeerId(Character victim, HitData lastHit, out long peerId) =>
        TryResolveAttackerPeerId(lastHit, out peerId)
        || KillCreditStore.TryGet(victim, StoredCreditMaxAgeSeconds, out peerId);
}
