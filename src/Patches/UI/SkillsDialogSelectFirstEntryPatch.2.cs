using System.Collections;
using HarmonyLib;
using SkillsReworked.UI.SkillPanel;

namespace SkillsReworked.Patches.UI;

// Skips the select-first coroutine while auto-scroll is suppressed
[HarmonyPatch(typeof(SkillsDialog), nameof(SkillsDialog.SelectFirstEntry))]
public static class SkillsDialogSelectFirstEntryPatch
{
    /// <summary>
    /// Handing back an empty coroutine keeps callers that start __result working while the
    /// selection is left unchanged.
    /// </summary>
    private static bool Prefix(ref IEnumerator __result)
    {
        if (SkillUiController.SuppressAutoScroll)
        {
            __result = Empty();
            return false;
        }
        return true;
    }

    private static IEnumerator Empty()
    {
        yield break;
    }
}
