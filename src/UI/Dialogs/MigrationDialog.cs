using System;
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.UI.Dialogs
{
    // Generic, Valheim-style modal popup used for one-shot notices. Built from native
    // GUIManager primitives.
    public static class MigrationDialog
    {
        private const float Width = 420f;     // outer panel width
        private const float Padding = 30f;    // distance from the panel edges to the text
        private const float SectionGap = 14f; // vertical gap between text sections
        private const float HighlightGap = 22f; // extra bottom space under the highlight/note block
        private const float ButtonWidth = 320f;
        private const float ButtonHeight = 32f;
        private const float ButtonSpacing = 8f;
        private const int GroupPriority = 20;  // UI focus group priority for gamepad control

        private static GameObject _root;

        public static bool IsOpen => _root != null;

        /// <summary>
        /// Replaces any open dialog first, so only one exists at a time. Blocks game input until
        /// Close runs; the panel starts square and is resized once every section and button is laid
        /// out.
        /// </summary>
        public static void Show(Content content, IList<ButtonSpec> buttons)
        {
            Close();
            if (GUIManager.Instance == null || GUIManager.CustomGUIFront == null)
            {
                Jotunn.Logger.LogWarning("[SkillsReworked] Migration dialog could not be shown: GUI not available.");
                return;
            }

            var guiMgr = GUIManager.Instance;
            _root = guiMgr.CreateWoodpanel(
                GUIManager.CustomGUIFront.transform,
                anchorMin: new Vector2(0.5f, 0.5f),
                anchorMax: new Vector2(0.5f, 0.5f),
                position: Vector2.zero,
                width: Width,
                height: Width,
                draggable: false);
            _root.name = "SkillsReworked_MigrationDialog";

            // y is the running distance from the panel top; each section is placed at y and then
            // adds its own height.
            float y = Padding;

            y += AddText(content.Intro, guiMgr.AveriaSerif, 16, Color.white, y) + SectionGap;

            if (!string.IsNullOrEmpty(content.Highlight))
            {
                // The highlight and its note only appear together: a note without a highlight is
                // never shown.
                y += 8f;
                y += AddText(content.Highlight, guiMgr.AveriaSerifBold, 34, guiMgr.ValheimOrange, y);
                if (!string.IsNullOrEmpty(content.Note))
                {
                    // The 6 px gap is added to y and passed as the note's top, so the note sits 6
                    // px below the highlight.
                    y += 6f + AddText(content.Note, guiMgr.AveriaSerif, 13, guiMgr.ValheimBeige, y + 6f);
                }
                y += HighlightGap;
            }

            y += AddText(content.Body, guiMgr.AveriaSerif, 16, Color.white, y) + SectionGap;
            // The extra 6 px sets the buttons slightly further from the warning than the other
            // section gaps.
            y += AddText(content.Warning, guiMgr.AveriaSerifBold, 16, guiMgr.ValheimYellow, y) + SectionGap + 6f;

            var createdButtons = new List<Button>();
            foreach (var spec in buttons)
            {
                var btnGo = guiMgr.CreateButton(
                    spec.Label,
                    _root.transform,
                    new Vector2(0.5f, 1f),
                    new Vector2(0.5f, 1f),
                    new Vector2(0f, -(y + 16f)),
                    ButtonWidth,
                    ButtonHeight);
                // Copied into a local so each listener keeps its own action; a null action makes
                // the button do nothing.
                var onClick = spec.OnClick;
                var btn = btnGo.GetComponent<Button>();
                btn.onClick.AddListener(() => onClick?.Invoke());
                createdButtons.Add(btn);
                y += ButtonHeight + ButtonSpacing;
            }

            // The last button added a trailing spacing that has nothing below it, so it is removed
            // before the bottom padding. Example: y = 300 after two buttons gives 300 - 8 + 30 =
            // 322.
            float totalHeight = y - ButtonSpacing + Padding;
            ((RectTransform)_root.transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight);

            SetUpGamepad(createdButtons);
            GUIManager.BlockInput(true);
        }

        // Register the buttons with a UIGroupHandler so controller/gamepad navigation
        // works, and give the buttons a focus-colour change.
        private static void SetUpGamepad(List<Button> buttons)
        {
            // With no buttons no focus group is added, so a gamepad has nothing to select.
            if (buttons.Count == 0) return;

            for (int i = 0; i < buttons.Count; i++)
            {
                var nav = buttons[i].navigation;
                nav.mode = Navigation.Mode.Explicit;
                // Explicit up/down links make the first and last buttons stop at the ends instead
                // of wrapping.
                nav.selectOnUp = i > 0 ? buttons[i - 1] : null;
                nav.selectOnDown = i < buttons.Count - 1 ? buttons[i + 1] : null;
                buttons[i].navigation = nav;

                var colors = buttons[i].colors;
                // Selected buttons look like hovered ones, so gamepad focus is visible.
                colors.selectedColor = colors.highlightedColor;
                buttons[i].colors = colors;
            }

            var handler = _root.AddComponent<UIGroupHandler>();
            handler.m_groupPriority = GroupPriority;
            // Default focus lands on the last button.
            handler.m_defaultElement = buttons[buttons.Count - 1].gameObject;
        }

        public static void Close()
        {
            // Safe to call when nothing is open; input is only unblocked if a dialog was actually
            // closed.
            if (_root == null) return;
            UnityEngine.Object.Destroy(_root);
            _root = null;
            GUIManager.BlockInput(false);
        }

        // Simple word-wrapped text block. Returns the height it occupies so callers can
        // accumulate layout.
        private static float AddText(string text, Font font, int fontSize, Color color, float top)
        {
            // Empty sections take no space, so the caller's added gap is the only effect.
            if (string.IsNullOrEmpty(text)) return 0f;

            // Fixed width so the text wraps and the panel grows vertically instead.
            const float textWidth = Width - Padding * 2f;

            var go = GUIManager.Instance.CreateText(
                text,
                _root.transform,
                new Vector2(0.5f, 1f),
                new Vector2(0.5f, 1f),
                Vector2.zero,
                font,
                fontSize,
                color,
                true,
                Color.black,
                width: textWidth,
                height: 20f,
                addContentSizeFitter: false);

            var t = go.GetComponent<Text>();
            t.alignment = TextAnchor.UpperCenter;
            t.horizontalOverflow = HorizontalWrapMode.Wrap;
            t.verticalOverflow = VerticalWrapMode.Overflow;

            // Rounded up so stacked blocks land on whole pixels and never overlap.
            float measuredHeight = Mathf.Ceil(t.preferredHeight);

            var rt = t.rectTransform;
            // Top pivot makes the anchored position the block's top edge, matching how y is
            // measured.
            rt.pivot = new Vector2(0.5f, 1f);
            rt.sizeDelta = new Vector2(textWidth, measuredHeight);
            rt.anchoredPosition = new Vector2(0f, -top);

            return measuredHeight;
        }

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
            public string Intro;     // explainer paragraph
            public string Highlight; // large accent title
            public string Note;      // small annotation under the highlight
            public string Body;      // body paragraph
            public string Warning;   // closing warning line
        }
    }
}
