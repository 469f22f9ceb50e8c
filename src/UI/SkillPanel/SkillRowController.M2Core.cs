/*
 * Holds the per-row state for an attribute header's allocation controls. A static list of every
 * live instance lets the layout refresh arrows and the dialog tear all of them down.
 * RefreshCounter mirrors the queued point count into the row and hides the controls once the skill
 * reaches level 100. DestroyAll removes the created buttons together with the components.
 */
using System.Collections.Generic;
using M2Core.UI;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.UI.Gamepad;
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.UI.SkillPanel
{
    public class SkillRowController : MonoBehaviour
    {
        public Skills.SkillType SkillType;
        public AttributeId Attribute;
        public Text CounterText;
        public InputField CounterInput;
        internal readonly List<GameObject> GamepadHintObjs = new List<GameObject>();
        internal GameObject PlusButtonObj, MinusButtonObj, CounterTextObj;
        internal GameObject ToggleButtonObj;
        /// <summary>
        /// Awake fills this list and OnDestroy empties it, so it tracks live instances without any
        /// separate registration.
        /// </summary>
        public static readonly List<SkillRowController> ActiveControllers = new List<SkillRowController>();

        void Awake()
        {
            ActiveControllers.Add(this);
        }

        void OnDestroy()
        {
            ActiveControllers.Remove(this);
        }

        public void RefreshCounter()
        {
            if (CounterText == null) return;
            bool skillMaxed = IsSkillMaxed();

            if (PlusButtonObj != null) PlusButtonObj.SetActive(!skillMaxed);
            if (MinusButtonObj != null) MinusButtonObj.SetActive(!skillMaxed);
            if (CounterTextObj != null) CounterTextObj.SetActive(!skillMaxed);

            // A maxed skill shows no controls, so the counter is left untouched.
            if (skillMaxed) return;

            int allocated = SkillUiController.GetAllocated(SkillType);
            // Writing the input's text raises its value-changed event. That is why the listener
            // attached to this field guards itself with a suppress flag.
            if (CounterInput != null)
                CounterInput.text = allocated.ToString();
            else
                CounterText.text = allocated.ToString();
            // While points are queued, the counter blinks between the planned colour at 55%
            // brightness and the full planned colour; at zero it returns to white.
            BlinkingTextEffect.SetActive(CounterText, allocated > 0,
                BlinkingTextEffect.Darken(SkillUiController.PlannedColor, 0.55f), SkillUiController.PlannedColor, Color.white);
        }

        public void ShowGamepadHints(bool show)
        {
            foreach (var hint in GamepadHintObjs)
            {
                if (hint != null) hint.SetActive(show);
            }
        }

        /// <summary>Rotate the collapse arrow to match the attribute's current expanded/collapsed state.</summary>
        public void RefreshCollapseArrow()
        {
            var arrow = ToggleButtonObj != null ? ToggleButtonObj.GetComponentInChildren<Text>() : null;
            if (arrow != null)
            {
                // Vanilla's ">" arrow points right; rotate it 90° so it reads as pointing down when the
                // attribute is expanded (its submenu is open), and upright when collapsed.
                arrow.rectTransform.localRotation = Quaternion.Euler(0f, 0f, SkillListLayout.IsCollapsed(Attribute) ? 0f : -90f);
            }
        }

        private bool IsSkillMaxed()
        {
            var player = SkillUiController.CurrentPlayer ?? Player.m_localPlayer;
            // Without a player or skill data, the controls stay visible.
            if (player == null) return false;
            var skill = player.GetSkills()?.GetSkill(SkillType);
            if (skill == null) return false;
            return skill.m_level >= 100f;
        }

        /// <summary>Drop all tracked controllers (called when the skill dialog closes/rebuilds).</summary>
        public static void DestroyAll()
        {
            // Iterates a copy and clears the shared list first. Each Object.Destroy later triggers
            // OnDestroy, and its Remove on the emptied list then does nothing.
            var copy = new List<SkillRowController>(ActiveControllers);
            ActiveControllers.Clear();
            foreach (var c in copy)
            {
                if (c == null)
                {
                    continue;
                }

                if (c.PlusButtonObj != null) Object.Destroy(c.PlusButtonObj);
                if (c.MinusButtonObj != null) Object.Destroy(c.MinusButtonObj);
                if (c.CounterTextObj != null) Object.Destroy(c.CounterTextObj);
                if (c.ToggleButtonObj != null) Object.Destroy(c.ToggleButtonObj);
                Object.Destroy(c);
            }
        }
    }
}
