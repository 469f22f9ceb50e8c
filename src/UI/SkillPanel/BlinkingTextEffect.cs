/*
 * Makes a Text pulse between two colours every frame, and lets callers switch that pulse on or off
 * for any Text without tracking the component themselves. SetActive adds the component once and
 * reuses it on later calls; turning it off only disables the component and restores a rest colour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.UI.SkillPanel
{
    public class BlinkingTextEffect : MonoBehaviour
    {
        public Text Target;
        public Color ColorA = Color.white;
        public Color ColorB = Color.white;
        public float Speed = 2f;

        void Update()
        {
            if (Target == null) return;
            // The sine of unscaled time is mapped to 0..1, so the pulse keeps running even when
            // the time scale is zero. At speed 5, one full cycle takes about 1.26 seconds.
            var t = (Mathf.Sin(Time.unscaledTime * Speed) + 1f) * 0.5f;
            Target.color = Color.Lerp(ColorA, ColorB, t);
        }

        /// <summary>Multiply a colour's RGB by factor (&lt;1 darkens, &gt;1 brightens), keeping alpha.</summary>
        public static Color Darken(Color c, float factor) => new Color(c.r * factor, c.g * factor, c.b * factor, c.a);

        /// <summary>Activate/deactivate a blinking text, idempotent across frames.</summary>
        public static void SetActive(Text target, bool active, Color colorA, Color colorB, Color restColor, float speed = 5f)
        {
            if (target == null) return;

            if (!active)
            {
                var existing = target.GetComponent<BlinkingTextEffect>();
                if (existing != null) existing.enabled = false;
                target.color = restColor;
                return;
            }

            var effect = target.GetComponent<BlinkingTextEffect>();
            if (effect == null)
                effect = target.gameObject.AddComponent<BlinkingTextEffect>();
            effect.Target = target;
            effect.ColorA = colorA;
            effect.ColorB = colorB;
            effect.Speed = speed;
            effect.enabled = true;
        }
    }
}
