using HarmonyLib;

namespace SkillsReworked.Bootstrap;

internal static class PatchBootstrap
{
    /// <summary>
    /// Harmony id is the plugin GUID, so UnpatchSelf removes only these patches.
    /// </summary>
    public static Harmony ApplyAll(string pluginGuid)
    {
        Harmony harmony = new Harmony(pluginGuid);
        harmony.PatchAll();
        return harmony;
    }
}
