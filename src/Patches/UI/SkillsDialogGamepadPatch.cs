/*
 * Harmony prefix, postfix and finalizer around SkillsDialog.Update for gamepad play. The prefix
 * hides inactive rows by swapping the dialog's own m_elements for only the visible rows and
 * mapping the selection index into that shorter list. The original Update then runs on the shorter
 * list. The postfix acts on the selected attribute row, and the finalizer always restores the full
 * list and maps the selection back. Flags set in the prefix carry over to the postfix and
 * finalizer within the same frame.
 */
using System.Collections.Generic;
using HarmonyLib;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.UI.Gamepad;
using SkillsReworked.UI.SkillPanel;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace SkillsReworked.Patches.UI
{
    // Keeps all of SkillsDialog's gamepad behaviour — navigation, boundary wrap,
    // auto-scroll, selection colours, the stick auto-repeat — intact, and adds the
    // attribute interaction on top: A toggles an attribute's group, the sideways
    // stick or D-pad presses its +/- button. Doing this around SkillsDialog.Update
    // means we never pile our own input handling on top of it.
    [HarmonyPatch(typeof(SkillsDialog), "Update")]
    public static class SkillsDialogGamepadPatch
    {
        // A stick held this far sideways is read as a +/- gesture, not navigation.
        private const float SidewaysStick = 0.3f;

        // Scratch list, reused every frame so this adds no allocation.
        private static readonly List<GameObject> AllRows = new List<GameObject>();

        /// <summary>
        /// True only when the prefix actually swapped the list; the finalizer restores the list
        /// only in that case.
        /// </summary>
        private static bool _narrowed;
        /// <summary>
        /// Set freshly by each prefix and read by the postfix in the same frame. Harmony still runs
        /// the postfix when the prefix returns false.
        /// </summary>
        private static bool _gamepad;

        // The attribute row carrying the Incr/Decr hint labels right now — one at a
        // time, since the hints belong to the selected row only.
        private static SkillRowController _hintRow;

        // ---- Prefix: hide collapsed skills while we have the real list -----
        // SkillsDialog.Update walks m_elements for selection and focus, so a hidden
        // skill row has to be out of that list while it runs.
        //
        // Skipped while one of our dialogs is open: such dialogs sit under the pause
        // menu but never pause the game, so this Update still runs behind them.
        private static bool Prefix(SkillsDialog __instance)
        {
            // Reset first, so every early return leaves attribute handling off. While one of our
            // dialogs is open, this means the postfix also clears the hints.
            _gamepad = false;
            if (SkillUiController.IsDialogOpen) { return false; }
            // Mouse, keyboard and touch use the untouched list.
            if (!UsingGamepad()) { return true; }
            _gamepad = true;

            // Stops a sideways push leaking into SkillsDialog's navigation.
            if (IsSideways(ZInput.GetJoyLeftStick())) { return false; }

            var list = __instance.m_elements;
            // Nothing to narrow; _narrowed stays false, so the finalizer leaves the list alone.
            if (list.Count == 0) { return true; }

            int current = Mathf.Clamp(__instance.m_selectionIndex, 0, list.Count - 1);
            // If the selected row is hidden, step back to the nearest visible row above it.
            // Example: selection 4 hidden and row 3 visible gives current = 3. Row 0 is kept even
            // if hidden, and then narrowedIndex stays 0.
            while (current > 0 && !IsVisible(list[current])) { current--; }

            AllRows.Clear();
            AllRows.AddRange(list);
            // The dialog's list is changed in place, so the full contents must live in AllRows
            // until the finalizer puts them back.
            list.Clear();

            int narrowedIndex = 0;
            for (int i = 0; i < AllRows.Count; i++)
            {
                if (!IsVisible(AllRows[i])) { continue; }
                // Example: visible rows 0, 2 and 3 with current = 3 become narrowed positions 0, 1
                // and 2, so narrowedIndex = 2.
                if (i == current) { narrowedIndex = list.Count; }
                list.Add(AllRows[i]);
            }

            __instance.m_selectionIndex = narrowedIndex;
            _narrowed = true;
            return true;
        }

        // ---- Postfix: attribute actions + hint visibility ------------------
        // Attribute interaction only applies while a gamepad is in use.
        private static void Postfix(SkillsDialog __instance)
        {
            // SelectedAttributeRow reads m_selectionIndex while the list is still narrowed, which
            // matches the index the original Update just worked with.
            SkillRowController attributeRow = _gamepad ? SelectedAttributeRow(__instance) : null;
            ShowHintsOn(attributeRow);

            if (attributeRow == null) { return; }

            if (ZInput.GetButtonDown("JoyButtonA"))
            {
                // Pressing A changes the group's layout, not the row's value.
                SkillListLayout.Toggle(attributeRow.Attribute);
            }

            bool sideways = IsSideways(ZInput.GetJoyLeftStick());
            // The D-pad always counts. The stick counts only when it is mostly sideways, so a
            // diagonal push stays navigation. Right means plus and left means minus, and only one
            // fires per frame.
            if (ZInput.GetButtonDown("JoyDPadRight") || (sideways && ZInput.GetButtonDown("JoyLStickRight")))
            {
                Click(attributeRow.PlusButtonObj);
            }
            else if (ZInput.GetButtonDown("JoyDPadLeft") || (sideways && ZInput.GetButtonDown("JoyLStickLeft")))
            {
                Click(attributeRow.MinusButtonObj);
            }
        }

        // ---- Finalizer: put the full list back -----------------------------
        // Also runs when SkillsDialog.Update throws, so the list is never left
        // narrowed for the rest of the session.
        private static void Finalizer(SkillsDialog __instance)
        {
            if (!_narrowed) { return; }
            _narrowed = false;

            var list = __instance.m_elements;

            // The original Update may have moved the selection, so the selected object is taken
            // from the narrowed list before that list is replaced.
            int narrowedIndex = __instance.m_selectionIndex;
            GameObject selected = narrowedIndex >= 0 && narrowedIndex < list.Count ? list[narrowedIndex] : null;

            list.Clear();
            list.AddRange(AllRows);
            AllRows.Clear();

            // The object's position in the full list becomes the new index. Example: narrowed
            // index 2 maps back to row 3 in the 0, 2, 3 example. If the row is not found, IndexOf
            // gives −1 and Max turns it into 0.
            __instance.m_selectionIndex = selected != null ? Mathf.Max(0, list.IndexOf(selected)) : 0;
        }

        private static bool UsingGamepad()
        {
            return ZInput.IsExclusiveGamepadActive() && !ZInput.IsTouchActive();
        }

        private static bool IsSideways(Vector2 stick)
        {
            // The x axis must pass 0.3 and beat y: (0.5, 0.4) counts, while (0.5, 0.6) and (0.25,
            // 0) do not.
            return Mathf.Abs(stick.x) > SidewaysStick && Mathf.Abs(stick.x) > Mathf.Abs(stick.y);
        }

        private static bool IsVisible(GameObject row)
        {
            // Only the row's own active flag is checked, not whether its parents are active.
            return row != null && row.activeSelf;
        }

        // The row the selection is on, when it is an attribute row.
        private static SkillRowController SelectedAttributeRow(SkillsDialog dialog)
        {
            var list = dialog.m_elements;
            int i = dialog.m_selectionIndex;
            if (i < 0 || i >= list.Count) { return null; }

            // Finds which live controller owns the selected row object; non-attribute rows have no
            // controller and give null.
            foreach (var c in SkillRowController.ActiveControllers)
            {
                if (c != null && c.gameObject == list[i]) { return c; }
            }
            return null;
        }

        // Only ever the attribute you are on — moving through several attributes
        // must not leave a trail of hints behind.
        private static void ShowHintsOn(SkillRowController row)
        {
            // Also covers null to null, so frames with no attribute selected cost nothing.
            if (row == _hintRow) { return; }

            if (_hintRow != null) { _hintRow.ShowGamepadHints(false); }
            if (row != null) { row.ShowGamepadHints(true); }
            _hintRow = row;
        }

        private static void Click(GameObject buttonObject)
        {
            // Hidden or non-interactable buttons are ignored, so the gamepad is held to the same
            // state as the mouse.
            if (buttonObject == null || !buttonObject.activeSelf) { return; }

            var button = buttonObject.GetComponent<Button>();
            if (button != null && button.IsInteractable()) { button.onClick.Invoke(); }
        }
    }
}
