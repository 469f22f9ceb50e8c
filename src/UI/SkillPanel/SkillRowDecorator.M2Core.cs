/*
 * Builds the controls on one attribute header row: a collapse toggle, minus and plus buttons, and
 * an editable counter, all parented to the row, with gamepad hints on the buttons. Every control
 * writes through SkillUiController's allocation calls, then refreshes the row's counter and the
 * shared points badge. The SkillRowController added to the row keeps references to these objects
 * so it can refresh them and later destroy them.
 */
using M2Core.UI;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.UI.Gamepad;
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.UI.SkillPanel
{
    /// <summary>Adds the collapse toggle and allocation controls to an attribute row after the list is
    ///          built.</summary>
    public static class SkillRowDecorator
    {
        public static void AddButtons(RectTransform row, Skills.SkillType skillType, AttributeId attribute)
        {
            if (row == null) return;

            var controller = row.gameObject.AddComponent<SkillRowController>();
            controller.SkillType = skillType;
            controller.Attribute = attribute;

            // All controls anchor at the row's left middle and are placed by x offset: toggle at
            // 142, minus at 165, plus at 190 and counter at 219.
            var anchor = new Vector2(0f, 0.5f);

            // Collapse toggle: a child of the attribute ROW so it shows/hides together with it.
            var toggleObj = UiButton.Create(row, ">", UiPlacement.At(anchor, new Vector2(18, 24), new Vector2(142, 0))).gameObject;
            toggleObj.GetComponent<Button>().onClick.AddListener(() => SkillListLayout.Toggle(attribute));
            controller.ToggleButtonObj = toggleObj;
            // The arrow is set right away, so a row built while its attribute is expanded already
            // shows it turned down.
            controller.RefreshCollapseArrow();

            var plusObj = UiButton.Create(row, "+", UiPlacement.At(anchor, new Vector2(24, 24), new Vector2(190, 0))).gameObject;
            var minusObj = UiButton.Create(row, "-", UiPlacement.At(anchor, new Vector2(24, 24), new Vector2(165, 0))).gameObject;

            var counterObj = CreateCounterInputField(row, anchor);
            controller.CounterInput = counterObj.GetComponent<InputField>();
            controller.CounterText = controller.CounterInput.textComponent;
            controller.PlusButtonObj = plusObj;
            controller.MinusButtonObj = minusObj;
            controller.CounterTextObj = counterObj;

            controller.RefreshCounter();

            // -- Gamepad hints ----------------------------------------------------------------------

            AddGamepadHint(controller, toggleObj, "JoyButtonA");
            AddGamepadHint(controller, minusObj, "JoyDPadLeft");
            AddGamepadHint(controller, plusObj, "JoyDPadRight");

            var ctrl = controller;
            plusObj.GetComponent<Button>().onClick.AddListener(() =>
            {
                var player = SkillUiController.CurrentPlayer ?? Player.m_localPlayer;
                if (player == null) return;

                // The skill's TRUE level (never the view-preview projection – that would let the player
                // allocate a skill past 100).
                if (SkillUiController.GetCurrentUnspent() <= 0)
                {
                    return;
                }

                // The cap uses the real level plus the points already queued. For example, level
                // 97.5 with 2 queued gives 100.5, which is above 100, so the click is ignored.
                // When the skill is missing, no cap is applied.
                var skill = player.GetSkills()?.GetSkill(ctrl.SkillType);
                if (skill != null)
                {
                    float projected = skill.m_level + SkillUiController.GetAllocated(ctrl.SkillType) + 1f;
                    if (projected > 100f)
                    {
                        return;
                    }
                }

                SkillUiController.ChangeAllocated(ctrl.SkillType, 1);
                ctrl.RefreshCounter();
                SkillUiController.RefreshPointsBadge();
            });

            minusObj.GetComponent<Button>().onClick.AddListener(() =>
            {
                int allocated = SkillUiController.GetAllocated(ctrl.SkillType);
                // This button never takes the queued count below zero.
                if (allocated <= 0)
                {
                    return;
                }

                SkillUiController.ChangeAllocated(ctrl.SkillType, -1);
                ctrl.RefreshCounter();
                SkillUiController.RefreshPointsBadge();
            });

            // One flag per row, shared with that row's value-changed listener. It drops the event
            // raised when RefreshCounter rewrites the text.
            bool suppressCounterInputEvent = false;
            controller.CounterInput.onValueChanged.AddListener(value =>
            {
                if (suppressCounterInputEvent)
                {
                    return;
                }

                // A failed parse leaves raw at 0, so an empty field or a lone minus sign clears
                // the allocation. Negative input clamps to 0, and anything above the allocatable
                // maximum clamps down; for example, typing 250 with 12 allocatable stores 12.
                int.TryParse(value, out int raw);
                int maxAllocatable = SkillUiController.GetMaxAllocatable(ctrl.SkillType);
                int clamped = Mathf.Clamp(raw, 0, maxAllocatable);

                suppressCounterInputEvent = true;
                try
                {
                    SkillUiController.SetAllocated(ctrl.SkillType, clamped);
                    ctrl.RefreshCounter();
                    // When clamping changed the typed value, the caret moves to the end of the
                    // rewritten text so further typing appends.
                    if (clamped != raw) ctrl.CounterInput.caretPosition = ctrl.CounterInput.text.Length;
                }
                finally
                {
                    suppressCounterInputEvent = false;
                }
                SkillUiController.RefreshPointsBadge();
            });

            controller.CounterInput.onEndEdit.AddListener(value =>
            {
                // The same clamp is applied again when editing ends, so the value committed on
                // leaving the field is always within range.
                int.TryParse(value, out int raw);
                int maxAllocatable = SkillUiController.GetMaxAllocatable(ctrl.SkillType);
                int clamped = Mathf.Clamp(raw, 0, maxAllocatable);
                SkillUiController.SetAllocated(ctrl.SkillType, clamped);
                ctrl.RefreshCounter();
                SkillUiController.RefreshPointsBadge();
            });
        }

        private static void AddGamepadHint(SkillRowController controller, GameObject button, string glyph)
        {
            var hint = GamepadHints.CreateHint(button.transform, new[] { glyph });
            if (hint == null) return;
            // Hints are scaled to 60% of their size. When CreateHint returns null, nothing is
            // tracked.
            hint.transform.localScale = Vector3.one * 0.6f;
            controller.GamepadHintObjs.Add(hint);
        }

        private static GameObject CreateCounterInputField(RectTransform row, Vector2 anchor)
        {
            var counterObj = new GameObject("Counter", typeof(RectTransform), typeof(Image), typeof(InputField));
            counterObj.transform.SetParent(row, false);
            var rect = (RectTransform)counterObj.transform;
            rect.anchorMin = anchor;
            rect.anchorMax = anchor;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = new Vector2(219f, 0f);
            rect.sizeDelta = new Vector2(30f, 20f);

            // Faint sliced text-field background that also receives clicks.
            var background = counterObj.GetComponent<Image>();
            background.sprite = UiSprites.Get("text_field");
            background.type = Image.Type.Sliced;
            background.color = new Color(1f, 1f, 1f, 0.15f);
            // The background takes the clicks that focus the field.
            background.raycastTarget = true;

            var input = counterObj.GetComponent<InputField>();
            input.lineType = InputField.LineType.SingleLine;
            input.contentType = InputField.ContentType.IntegerNumber;
            // Three characters cap typed values at 999 before clamping. Integer content still
            // allows a leading minus sign.
            input.characterLimit = 3;

            // Centered white body text with a black outline, stretched over the whole field.
            var textObj = new GameObject("Text", typeof(RectTransform), typeof(Text));
            textObj.transform.SetParent(counterObj.transform, false);
            var textRect = (RectTransform)textObj.transform;
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.offsetMin = Vector2.zero;
            textRect.offsetMax = Vector2.zero;

            var text = textObj.GetComponent<Text>();
            text.text = "0";
            text.font = UiTheme.Fonts.Body;
            text.fontSize = 16;
            text.color = Color.white;
            text.alignment = TextAnchor.MiddleCenter;
            text.supportRichText = false;
            var outline = textObj.AddComponent<Outline>();
            outline.effectColor = Color.black;
            input.textComponent = text;

            return counterObj;
        }
    }
}
