using System.Collections.Generic;
using Jotunn.Managers;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.UI.Gamepad;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SkillsReworked.UI.SkillPanel
{
    /// <summary>
    /// One row's state for the mod's leveling controls (+/- buttons, counter input,
    /// collapse toggle), created manually via GUIManager.CreateButton.
    /// </summary>
    public class SkillRowController : MonoBehaviour
    {
        /// <summary>
        /// Every live row's controller.
        /// </summary>
        public static readonly List<SkillRowController> ActiveControllers =
            new List<SkillRowController>();

        public Skills.SkillType SkillType;
        public AttributeId Attribute;
        public Text CounterText;
        /// <summary>The editable counter field (input fields are never styled by the mod, so
        /// it reads identically on every row). <see cref="CounterText"/> is its text.</summary>
        public InputField CounterInput;
        internal GameObject PlusButtonObj;
        internal GameObject MinusButtonObj;
        internal GameObject CounterTextObj;

        /// <summary>The artificial cog toggle; its ▶ glyph rotates to ▼ while the
        /// attribute is expanded.</summary>
        internal GameObject ToggleButtonObj;
        /// <summary>Gamepad-button hint labels attached to this row's buttons.</summary>
        internal readonly List<GameObject> GamepadHintObjs = new List<GameObject>();

        // skills already at level 100 (no level-ups left) hide the +/- buttons and the
        // counter entirely
        public void RefreshCounter()
        {
            if (CounterText == null) return;
            // A maxed skill hides its controls and skips the counter update.
            bool maxed = IsSkillMaxed();

            if (PlusButtonObj != null) PlusButtonObj.SetActive(!maxed);
            if (MinusButtonObj != null) MinusButtonObj.SetActive(!maxed);
            if (CounterTextObj != null) CounterTextObj.SetActive(!maxed);
            if (maxed) return;

            int allocated = SkillUiController.GetAllocated(SkillType);
            // the counter stays a plain, easy-to-read number
            if (CounterInput != null) CounterInput.text = allocated.ToString();
            else CounterText.text = allocated.ToString();
            // blink only while a pending allocation is visible
            BlinkingTextEffect.SetActive(CounterText, allocated > 0,
                BlinkingTextEffect.Darken(SkillUiController.PlannedColor, 0.55f),
                SkillUiController.PlannedColor, Color.white);
        }

        /// <summary>Shows or hides this row's gamepad-button hints.</summary>
        public void ShowGamepadHints(bool show)
        {
            foreach (GameObject hint in GamepadHintObjs)
            {
                if (hint != null) hint.SetActive(show);
            }
        }

        /// <summary>Refreshes the cog toggle's glyph: ▶, or ▼ once the attribute
        /// expanded (the ▶ Text child, rotated 90° clockwise).</summary>
        public void RefreshCollapseArrow()
        {
            var text = ToggleButtonObj != null ? ToggleButtonObj.GetComponentInChildren<Text>() : null;
            if (text != null)
            {
                // Zero degrees shows ▶ for a collapsed group; -90° turns it clockwise to ▼ when
                // expanded.
                text.rectTransform.localRotation = Quaternion.Euler(
                    0f, 0f, SkillListLayout.IsCollapsed(Attribute) ? 0f : -90f);
            }
        }

        private bool IsSkillMaxed()
        {
            Player player = SkillUiController.CurrentPlayer ?? Player.m_localPlayer;
            if (player == null) return false;
            Skills.Skill skill = player.GetSkills()?.GetSkill(SkillType);
            // A missing skill counts as not maxed, so its controls stay visible.
            return skill != null && skill.m_level >= AttributeRegistry.MaxLevel;
        }

        /// <summary>Removes the previous build's controls and controllers before each
        /// rebuild of the list, so they don't pile up on reused rows.</summary>
        public static void DestroyAll()
        {
            // Copied first because destroying a controller runs OnDestroy, which removes it from
            // ActiveControllers during the loop.
            var controllers = new List<SkillRowController>(ActiveControllers);
            ActiveControllers.Clear();
            foreach (SkillRowController controller in controllers)
            {
                if (controller == null) continue;
                if (controller.PlusButtonObj != null) Object.Destroy(controller.PlusButtonObj);
                if (controller.MinusButtonObj != null) Object.Destroy(controller.MinusButtonObj);
                if (controller.CounterTextObj != null) Object.Destroy(controller.CounterTextObj);
                if (controller.ToggleButtonObj != null) Object.Destroy(controller.ToggleButtonObj);
                // Only the controls and the component are destroyed; the row object belongs to the
                // dialog and is reused.
                Object.Destroy(controller);
            }
        }

        private void Awake()
        {
            ActiveControllers.Add(this);
        }

        private void OnDestroy()
        {
            ActiveControllers.Remove(this);
        }
    }

    /// <summary>
    /// Injects the mod's leveling controls — +/- buttons and a live counter —
    /// directly into attribute rows, and wires their callbacks.
    /// </summary>
    public static class SkillRowDecorator
    {
        public static void AddButtons(RectTransform row, Skills.SkillType skillType, AttributeId attribute)
        {
            if (row == null) return;

            // Build destroys every controller before decorating again, so each row carries at most
            // one controller.
            SkillRowController ctrl = row.gameObject.AddComponent<SkillRowController>();
            ctrl.SkillType = skillType;
            ctrl.Attribute = attribute;

            Vector2 anchor = new Vector2(0f, 0.5f);
            float buttonSz = 24f; float minusX = 165f;
            float plusX  = 190f;
            // artificial cog toggle, left of the +/- buttons
            float toggleX = 142f;

            GameObject toggleButton = GUIManager.Instance.CreateButton(">", row, anchor, anchor,
                new Vector2(toggleX, 0f), 18f, buttonSz);
            toggleButton.GetComponent<Button>().onClick.AddListener(() => SkillListLayout.Toggle(attribute));
            ctrl.ToggleButtonObj = toggleButton;
            ctrl.RefreshCollapseArrow();

            GameObject plusButton = GUIManager.Instance.CreateButton("+", row, anchor, anchor,
                new Vector2(plusX, 0f), buttonSz, buttonSz);
            GameObject minusButton = GUIManager.Instance.CreateButton("-", row, anchor, anchor,
                new Vector2(minusX, 0f), buttonSz, buttonSz);

            GameObject counterTextObj = CreateCounterInputField(row, anchor);

            ctrl.CounterInput = counterTextObj.GetComponent<InputField>();
            ctrl.CounterText = ctrl.CounterInput.textComponent;
            ctrl.PlusButtonObj = plusButton;
            ctrl.MinusButtonObj = minusButton;
            ctrl.CounterTextObj = counterTextObj;
            ctrl.RefreshCounter();

            // gamepad-button hints on the toggle and the +/- buttons
            AddGamepadHint(ctrl, toggleButton, "JoyButtonA");
            AddGamepadHint(ctrl, minusButton, "JoyDPadLeft");
            AddGamepadHint(ctrl, plusButton, "JoyDPadRight");

            plusButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                Player player = SkillUiController.CurrentPlayer ?? Player.m_localPlayer;
                if (player == null) return;

                // can't allocate if no unspent skills
                if (SkillUiController.GetCurrentUnspent() <= 0) return;

                Skills.Skill skill = player.GetSkills()?.GetSkill(ctrl.SkillType);
                if (skill != null)
                {
                    float preview = skill.m_level + SkillUiController.GetAllocated(ctrl.SkillType) + 1f;
                    // Planning stops at level 100; a level 99.5 skill with nothing planned
                    // previews 100.5 and is refused.
                    if (preview > AttributeRegistry.MaxLevel) return;
                }

                SkillUiController.ChangeAllocated(ctrl.SkillType, 1);
                ctrl.RefreshCounter();
                SkillUiController.RefreshPointsBadge();
            });

            minusButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Planned points never go below zero.
                if (SkillUiController.GetAllocated(ctrl.SkillType) <= 0) return;
                SkillUiController.ChangeAllocated(ctrl.SkillType, -1);
                ctrl.RefreshCounter();
                SkillUiController.RefreshPointsBadge();
            });

            // guard against the SetText feedback loop we create whenever we programmatically
            // sanitize a bad value back into the field
            bool suppressCounterInputEvent = false;

            ctrl.CounterInput.onValueChanged.AddListener((string value) =>
            {
                if (suppressCounterInputEvent) return;

                // A failed parse, such as an empty field, leaves 0, which clears the allocation.
                int.TryParse(value, out int rawValue);
                int maxAlloc = SkillUiController.GetMaxAllocatable(ctrl.SkillType);
                // Out-of-range typing is clamped; with a cap of 12, typing 50 stores 12.
                int clamped = Mathf.Clamp(rawValue, 0, maxAlloc);

                // RefreshCounter writes the text back into the field, which would fire
                // onValueChanged again; the flag stops that re-entry, and finally clears it even
                // if the refresh throws.
                suppressCounterInputEvent = true;
                try
                {
                    SkillUiController.SetAllocated(ctrl.SkillType, clamped);
                    ctrl.RefreshCounter();
                    // caret is reset by any programmatic SetText, so restore it to the end to
                    // keep typing sequential digits naturally
                    if (clamped != rawValue) ctrl.CounterInput.caretPosition = ctrl.CounterInput.text.Length;
                }
                finally
                {
                    suppressCounterInputEvent = false;
                }

                SkillUiController.RefreshPointsBadge();
            });

            // onEndEdit fires even when int.TryParse fails, so the field always
            // settles back to a valid clamped value on blur/Return
            ctrl.CounterInput.onEndEdit.AddListener((string value) =>
            {
                // Repeats the clamp so the stored value and the field agree once editing ends.
                int.TryParse(value, out int rawValue);
                int maxAlloc = SkillUiController.GetMaxAllocatable(ctrl.SkillType);
                int clamped = Mathf.Clamp(rawValue, 0, maxAlloc);

                SkillUiController.SetAllocated(ctrl.SkillType, clamped);
                ctrl.RefreshCounter();
                SkillUiController.RefreshPointsBadge();
            });
        }

        /// <summary>A gamepad-button hint chip on a mod row button (scaled to fit small
        /// rows), tracked by the controller so it can be shown and hidden.</summary>
        private static void AddGamepadHint(SkillRowController controller, GameObject button, string glyph)
        {
            GameObject hint = GamepadHints.CreateHint(button.transform, glyph);
            if (hint == null) return;
            // Scaled down so the hint chip fits the 24-unit row buttons.
            hint.transform.localScale = Vector3.one * 0.6f;
            controller.GamepadHintObjs.Add(hint);
        }

        private static GameObject CreateCounterInputField(RectTransform row, Vector2 anchor)
        {
            // input fields are never styled by the mod, so the counter looks identical on
            // every row (no per-style text differences)
            GameObject obj = new GameObject("Counter", typeof(RectTransform),
                typeof(Image), typeof(InputField));
            obj.transform.SetParent(row, false);
            RectTransform rect = (RectTransform)obj.transform;
            rect.anchorMin = anchor;
            rect.anchorMax = anchor;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = new Vector2(219f, 0f);
            rect.sizeDelta = new Vector2(30f, 20f);

            Image image = obj.GetComponent<Image>();
            image.sprite = GUIManager.Instance.GetSprite("text_field");
            image.type = Image.Type.Sliced;
            image.color = new Color(1f, 1f, 1f, 0.15f);
            image.raycastTarget = true;

            InputField input = obj.GetComponent<InputField>();
            input.lineType = InputField.LineType.SingleLine;
            input.contentType = InputField.ContentType.IntegerNumber;
            // Three digits are enough for allocations up to 100.
            input.characterLimit = 3;

            GameObject textObj = new GameObject("Text", typeof(RectTransform), typeof(Text));
            textObj.transform.SetParent(obj.transform, false);
            RectTransform textRect = (RectTransform)textObj.transform;
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.offsetMin = Vector2.zero;
            textRect.offsetMax = Vector2.zero;

            Text text = textObj.GetComponent<Text>();
            text.text = "0";
            text.font = GUIManager.Instance.AveriaSerifBold;
            text.fontSize = 16;
            text.color = Color.white;
            text.alignment = TextAnchor.MiddleCenter;
            // Rich text is off so typed characters are never read as markup.
            text.supportRichText = false;

            Outline outline = textObj.AddComponent<Outline>();
            outline.effectColor = Color.black;

            // The InputField shows and edits through this Text, which is also the controller's
            // CounterText.
            input.textComponent = text;
            return obj;
        }
    }
}
