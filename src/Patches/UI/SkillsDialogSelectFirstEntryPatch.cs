/*
 * Harmony prefix on SkillsDialog.SelectFirstEntry that, while SkillUiController.SuppressAutoScroll
 * is set, replaces the coroutine the dialog would run with one that finishes at once.
 */
using System.Collections;
using HarmonyLib;

namespace SkillsReworked.Patches.UI
{
    // Stops SkillsDialog auto-scrolling to the first row while the mod has
    // auto-scroll suppressed. The reworked list parks rows at its own positions
    // (and collapsed sections leave holes), so the automatic snap is unwanted.
    //
    // Returns an empty enumerator instead of running the original method.
    [HarmonyPatch(typeof(SkillsDialog), "SelectFirstEntry")]
    public static class SkillsDialogSelectFirstEntryPatch
    {
        private static bool Prefix(ref IEnumerator __result)
        {
            if (SkillsReworked.UI.SkillPanel.SkillUiController.SuppressAutoScroll)
            {
                __result = EmptyEnumerator();
                // Returning false skips the original method, so the caller receives only the empty
                // enumerator.
                return false;
            }
            // With suppression off, the original method runs and produces its own coroutine.
            return true;
        }

        /// <summary>
        /// Yields nothing; a coroutine started from it ends on its first step.
        /// </summary>
        private static IEnumerator EmptyEnumerator() { yield break; }
    }
}
