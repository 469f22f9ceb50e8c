/*
 * Creates a Harmony instance under the plugin id, applies every patch class in this assembly and
 * returns the instance.
 */
using HarmonyLib;

namespace SkillsReworked.Bootstrap;

/// <summary>
/// Applies the Harmony patches.
/// </summary>
internal static class PatchBootstrap {
    public static Harmony ApplyAll(string pluginGuid) {
        var harmony = new Harmony(pluginGuid);
        harmony.PatchAll();
        return harmony;
    }
}
