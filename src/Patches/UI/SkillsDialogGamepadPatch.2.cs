// Gamepad support for the skill list.

using System.Collections.Generic;
using HarmonyLib;
using SkillsReworked.UI.SkillPanel;
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.Patches.UI;

[HarmonyPatch(typeof(SkillsDialog), nameof(SkillsDialog.Update))]
public static class SkillsDialogGamepadPatch
{
    // Left-stick travel that is mostly sideways adjusts attribute points
    // instead of moving the selection.
    private const float SidewaysStick = 0.3f;

    /// <summary>
    /// Holds the full row list while m_elements is temporarily narrowed for the game's update.
    /// </summary>
    private static readonly List<GameObject> AllRows = new();
    private static bool _narrowed;
    private static bool _gamepad;
    private static SkillRowController _hintRow;

    private static bool UsingGamepad()
    {
        return ZInput.IsExclusiveGamepadActive() && !ZInput.IsTouchActive();
    }

    // Skips the game's update while our own dialog is open, and narrows the
    // navigable rows to the visible ones for gamepad selection.
    private static bool Prefix(SkillsDialog __instance)
    {
        // Reset every frame so Postfix acts only on frames where gamepad input was seen.
        _gamepad = false;

        if (SkillUiController.IsDialogOpen)
        {
            return false;
        }

        if (!UsingGamepad())
        {
            return true;
        }

        _gamepad = true;
        if (IsSideways(ZInput.GetJoyLeftStick()))
        {
            // Skipping the game's update stops sideways stick travel from also moving the
            // selection.
            return false;
        }

        List<GameObject> rows = __instance.m_elements;
        if (rows.Count == 0)
        {
            return true;
        }

        int index = Mathf.Clamp(__instance.m_selectionIndex, 0, rows.Count - 1);
        // A hidden selected row falls back to the nearest visible row above it, or index 0.
        while (index > 0 && !IsVisible(rows[index]))
        {
            index--;
        }

        AllRows.Clear();
        AllRows.AddRange(rows);
        rows.Clear();
        int visibleIndex = 0;
        for (int i = 0; i < AllRows.Count; i++)
        {
            if (!IsVisible(AllRows[i]))
            {
                continue;
            }

            if (i == index)
            {
                visibleIndex = rows.Count;
            }

            rows.Add(AllRows[i]);
        }

        // Remaps the selection into the narrowed list. For example, with rows 0..4 where 1 and 3
        // are hidden, index 4 becomes 2.
        __instance.m_selectionIndex = visibleIndex;
        _narrowed = true;
        return true;
    }

    private static bool IsSideways(Vector2 stick)
    {
        return Mathf.Abs(stick.x) > SidewaysStick && Mathf.Abs(stick.x) > Mathf.Abs(stick.y);
    }

    private static void Postfix(SkillsDialog __instance)
    {
        SkillRowController row = _gamepad ? SelectedAttributeRow(__instance) : null;
        ShowHintsOn(row);

        if (row == null)
        {
            return;
        }

        if (ZInput.GetButtonDown("JoyButtonA"))
        {
            SkillListLayout.Toggle(row.Attribute);
        }

        bool sideways = IsSideways(ZInput.GetJoyLeftStick());
        // The d-pad always adjusts points, while stick presses count only when the stick is mostly
        // sideways.
        if (ZInput.GetButtonDown("JoyDPadRight") || (sideways && ZInput.GetButtonDown("JoyLStickRight")))
        {
            Click(row.PlusButtonObj);
        }
        else if (ZInput.GetButtonDown("JoyDPadLeft") || (sideways && ZInput.GetButtonDown("JoyLStickLeft")))
        {
            Click(row.MinusButtonObj);
        }
    }

    /// <summary>
    /// A finalizer runs even if the original or the postfix throws, so the full row list is always
    /// restored.
    /// </summary>
    private static void Finalizer(SkillsDialog __instance)
    {
        if (!_narrowed)
        {
            return;
        }

        _narrowed = false;

        List<GameObject> rows = __instance.m_elements;
        int index = __instance.m_selectionIndex;
        GameObject selected = (index >= 0 && index < rows.Count) ? rows[index] : null;
        rows.Clear();
        rows.AddRange(AllRows);
        AllRows.Clear();

        // Maps the selection back to its index in the full list, or 0 if it is lost.
        __instance.m_selectionIndex = selected != null ? Mathf.Max(0, rows.IndexOf(selected)) : 0;
    }

    private static bool IsVisible(GameObject row)
    {
        return row != null && row.activeSelf;
    }

    private static SkillRowController SelectedAttributeRow(SkillsDialog dialog)
    {
        List<GameObject> elements = dialog.m_elements;
        int index = dialog.m_selectionIndex;
        if (index < 0 || index >= elements.Count)
        {
            return null;
        }

        foreach (SkillRowController row in SkillRowController.ActiveControllers)
        {
            // Only rows that belong to a live controller count as attribute rows; any other
            // selection yields null.
            if (row != null && row.gameObject == elements[index])
            {
                return row;
            }
        }

        return null;
    }

    private static void ShowHintsOn(SkillRowController row)
    {
        // Hints are switched only when the selected row changes.
        if (row == _hintRow)
        {
            return;
        }

        if (_hintRow != null)
        {
            _hintRow.ShowGamepadHints(false);
        }

        if (row != null)
        {
            row.ShowGamepadHints(true);
        }

        _hintRow = row;
    }

    private static void Click(GameObject buttonObject)
    {
        // Hidden or non-interactable buttons are not clicked, so gamepad input obeys the same
        // rules as the mouse.
        if (buttonObject == null || !buttonObject.activeSelf)
        {
            return;
        }

        Button button = buttonObject.GetComponent<Button>();
        if (button != null && button.IsInteractable())
        {
            button.onClick.Invoke();
        }
    }
}
