// Stand-in for the one member of HarmonyX (the Harmony that BepInEx ships) that the plug-in calls and
// Lib.Harmony lacks: removing only the patches made under this Harmony instance's id.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
