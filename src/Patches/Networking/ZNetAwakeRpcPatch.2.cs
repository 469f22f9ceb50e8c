using HarmonyLib;
using SkillsReworked.Systems.Rewards;
using UnityEngine;

namespace SkillsReworked.Patches.Networking;

[HarmonyPatch(typeof(ZNet), nameof(ZNet.Awake))]
internal static class ZNetAwakeRpcPatch
{
    /// <summary>
    /// Postfix on ZNet.Awake: register <see cref="KillRewardFlow.RPC_OnCharacterDied"/> for the mod's custom RPC.
    /// </summary>
    private static void Postfix()
    {
        // The generic types must match the sender's argument order (killer peer, xp, ?, defeat
        // key, boss, position) or the call will not deserialize.
        ZRoutedRpc.instance?.Register<long, float, int, string, bool, Vector3>("SkillsReworked_RPC_CharacterDied", KillRewardFlow.RPC_OnCharacterDied);
    }
}
