/*
 * After each Player's Awake, registers the group-share handler on that player's network view under
 * the shared RPC name.
 */
using HarmonyLib;
using SkillsReworked.Integration.Groups;

namespace SkillsReworked.Patches.Players
{
    [HarmonyPatch(typeof(Player), nameof(Player.Awake))]
    public static class PlayerAwakeGroupShareRpcPatch
    {
        private static void Postfix(Player __instance)
        {
            if (__instance?.m_nview == null) return;

            // The generic argument types must match, in order, the values that the broadcaster
            // passes to InvokeRPC.
            __instance.m_nview.Register<string, UnityEngine.Vector3, float, int>(
                GroupXpIntegration.GroupShareRpcName,
                GroupXpIntegration.RPC_AwardGroupShare);
        }
    }
}
