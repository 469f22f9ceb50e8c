/*
 * Builds and tears down one modal wooden panel at a time. Show closes any open panel, stacks the
 * non-empty text sections from the top, places one button per spec below them, and then sets the
 * panel height to fit. The static _root is the only shared state, and AddText and SetUpGamepad
 * both write into it, so they only work while Show has a panel open. An input block is pushed once
 * for each panel that is shown and popped by Close, so every successful Show must be paired with a
 * Close.
 */
using System;
using System.Collections.Generic;
using SkillsReworked.Bootstrap;
using M2Core.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SkillsReworked.UI.Dialogs;

public static class MigrationDialog
{
    /// <summary>
    /// Starting width and height of the square panel; Show later replaces the height with the
    /// measured content height.
    /// </summary>
    private const float Width = 420f;
    private const float Padding = 30f;
    private const float SectionGap = 14f;
    private const float HighlightGap = 22f;
    private const float ButtonWidth = 320f;
    private const float ButtonHeight = 32f;
    private const float ButtonSpacing = 8f;
    private const int GroupPriority = 20;
    /// <summary>
    /// Private token passed to both Push and Pop, so the input block taken here is released by this
    /// dialog and by no other owner.
    /// </summary>
    private static readonly object InputBlockOwner = new();
    private static GameObject _root;

    public static bool IsOpen => _root != null;

    public struct ButtonSpec
    {
        public string Label;
        public Action OnClick;

        public ButtonSpec(string label, Action onClick)
        {
            Label = label;
            OnClick = onClick;
        }
    }

    public struct Content
    {
        public string Intro;
        public string Highlight;   // drawn large
        public string Note;        // small detail under the highlight
        public string Body;
        public string Warning;
    }

    public static void Show(Content content, IList<ButtonSpec> buttons)
    {
        // Closing first means there is never more than one panel and one input block, even when
        // Show is called twice in a row.
        Close();

        // Without the front UI layer, nothing is created and no input block is pushed, so IsOpen
        // stays false.
        if (UiRoot.Front == null)
        {
            SkillsReworkedPlugin.Log.LogWarning("[SkillsReworked] Migration dialog could not be shown: GUI not available.");
            return;
        }

        _root = UiPanel.CreateWood(UiRoot.Front, UiPlacement.Center(new Vector2(Width, Width)), false).gameObject;
        _root.name = "SkillsReworked_MigrationDialog";

        // Lays out the text blocks top to bottom and returns the occupied
        // height.
        float TextBlock()
        {
            float used = Padding;

            // An empty section adds no height but still adds its SectionGap, so the spacing after
            // an empty intro remains.
            used += AddText(content.Intro, UiTheme.Fonts.BodyRegular, 16, Color.white, used) + SectionGap;

            if (!string.IsNullOrEmpty(content.Highlight))
            {
                // extra space above the highlight
                used += 8f;
                used += AddText(content.Highlight, UiTheme.Fonts.Body, 34, UiTheme.Colors.Orange, used);

                // The note is only laid out together with a highlight, and it sits 6 units below
                // it.
                if (!string.IsNullOrEmpty(content.Note))
                    used += 6f + AddText(content.Note, UiTheme.Fonts.BodyRegular, 13, UiTheme.Colors.Beige, used + 6f);

                used += HighlightGap;
            }

            used += AddText(content.Body, UiTheme.Fonts.BodyRegular, 16, Color.white, used) + SectionGap;
            used += AddText(content.Warning, UiTheme.Fonts.Body, 16, UiTheme.Colors.Yellow, used) + SectionGap + 6f;

            return used;
        }

        var buttons_ = new List<Button>();

        float TextHeight = TextBlock();
        float buttonTop = TextHeight;

        // Example: after 200 units of text, the first button's top sits 216 down and the second
        // 256 down, since each step is 32 plus 8.
        for (int i = 0; i < buttons.Count; i++)
        {
            var button = UiButton.Create(
                _root.transform,
                buttons[i].Label,
                UiPlacement.At(new Vector2(0.5f, 1f), new Vector2(ButtonWidth, ButtonHeight), new Vector2(0f, -(buttonTop + 16f))));
            // Copied to a local on each iteration so each listener invokes its own spec's action;
            // a null action makes the click do nothing.
            var action = buttons[i].OnClick;
            var component = button.GetComponent<Button>();
            component.onClick.AddListener(() => action?.Invoke());

            buttons_.Add(component);
            buttonTop += ButtonHeight + ButtonSpacing;
        }

        // Removes the spacing after the last button and adds bottom padding: two buttons after 200
        // units of text give 280 minus 8 plus 30, a height of 302.
        float totalHeight = buttonTop - ButtonSpacing + Padding;
        ((RectTransform)_root.transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight);

        SetUpGamepad(buttons_);
        UiInputBlock.Push(InputBlockOwner);
    }

    // Gamepad support for the stacked buttons: explicit up/down navigation,
    // and a selected button takes the hover colour.
    private static void SetUpGamepad(List<Button> buttons)
    {
        // With no buttons, no group handler is added and nothing gets a default selection.
        if (buttons.Count == 0)
            return;

        for (int i = 0; i < buttons.Count; i++)
        {
            var navigation = buttons[i].navigation;
            navigation.mode = Navigation.Mode.Explicit;
            // The first and last buttons get null neighbours, so pressing up on the top button or
            // down on the bottom one does not wrap around.
            navigation.selectOnUp = i > 0 ? buttons[i - 1] : null;
            navigation.selectOnDown = i < buttons.Count - 1 ? buttons[i + 1] : null;
            buttons[i].navigation = navigation;

            var colors = buttons[i].colors;
            // Makes the gamepad-selected button look like a mouse-hovered one.
            colors.selectedColor = colors.highlightedColor;
            buttons[i].colors = colors;
        }

        var handler = _root.AddComponent<UIGroupHandler>();
        handler.m_groupPriority = GroupPriority;

        // The bottom button is the default selection.
        GameObject defaultButton = buttons[buttons.Count - 1].gameObject;
        handler.m_defaultElement = defaultButton;
    }

    public static void Close()
    {
        // Returning early when nothing is open stops Pop from running without a matching Push.
        if (_root == null)
            return;

        UnityEngine.Object.Destroy(_root);
        // Cleared at once so IsOpen turns false immediately and a following Show starts fresh.
        _root = null;
        UiInputBlock.Pop(InputBlockOwner);
    }

    /// <summary>Adds a text block at the given top inset and returns the
    /// height it occupies.</summary>
    private static float AddText(string text, Font font, int fontSize, Color color, float top)
    {
        // Empty sections create no label and take no space.
        if (string.IsNullOrEmpty(text))
            return 0f;

        // A width of 360 leaves the 30-unit padding on each side of the 420-wide panel.
        const float textWidth = 360f;

        var label = UiText.Create(
            _root.transform,
            text,
            UiPlacement.At(new Vector2(0.5f, 1f), new Vector2(textWidth, 20f)),
            new UiTextStyle(font, fontSize, color, true, TextAnchor.UpperCenter));
        label.horizontalOverflow = HorizontalWrapMode.Wrap;
        label.verticalOverflow = VerticalWrapMode.Overflow;

        // The label is created 20 high only so it can be measured: with wrapping on,
        // preferredHeight gives the wrapped height, rounded up. The rect is then resized to that
        // height, with its top pivot at the given inset.
        float height = Mathf.Ceil(label.preferredHeight);
        var rect = label.rectTransform;
        rect.pivot = new Vector2(0.5f, 1f);
        rect.sizeDelta = new Vector2(textWidth, height);
        rect.anchoredPosition = new Vector2(0f, -top);

        return height;
    }
}
