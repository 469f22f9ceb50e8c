/*
 * Registers the routed RPC that announces character deaths once ZNet has woken, with
 * KillRewardFlow.RPC_OnCharacterDied as its handler.
 */
using HarmonyLib;
using SkillsReworked.Systems.Rewards;
using UnityEngine;

namespace SkillsReworked.Patches.Networking
{
    /// <summary>
    /// Registers the death broadcast RPC.
    /// </summary>
    [HarmonyPatch(typeof(ZNet), nameof(ZNet.Awake))]
    internal static class ZNetAwakeRpcPatch
    {
        private static void Postfix()
        {
            // Senders must pass arguments of exactly these types in this order. Without a routed
            // RPC instance, nothing is registered.
            ZRoutedRpc.instance?.Register<long, float, int, string, bool, Vector3>(
                KillRewardFlow.CharacterDiedRpc,
                KillRewardFlow.RPC_OnCharacterDied);
        }
    }
}
