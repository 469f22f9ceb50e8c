using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.UI.SkillPanel
{
    public class BlinkingTextEffect : MonoBehaviour
    {
        public Text Target;
        public Color ColorA = Color.white;
        public Color ColorB = Color.white;
        public float Speed  = 2f;

        private void Update()
        {
            if (Target == null) return;
            // Maps the sine from -1..1 into 0..1, so the colour swings between ColorA and ColorB;
            // unscaled time keeps it blinking while the game is paused or time-scaled.
            float t = (Mathf.Sin(Time.unscaledTime * Speed) + 1f) * 0.5f;
            Target.color = Color.Lerp(ColorA, ColorB, t);
        }

        public static Color Darken(Color c, float factor) =>
            new Color(c.r * factor, c.g * factor, c.b * factor, c.a);

        public static void SetActive(Text target, bool active,
                                     Color colorA, Color colorB, Color restColor,
                                     float speed = 5f)
        {
            if (target == null) return;

            // An inactive blink only disables the component, so the next activation on the same
            // Text reuses it instead of adding another.
            if (!active)
            {
                BlinkingTextEffect existing = target.GetComponent<BlinkingTextEffect>();
                if (existing != null) existing.enabled = false;
                // Set after disabling, since an enabled effect would overwrite the colour on its
                // next Update.
                target.color = restColor;
            }
            else
            {
                BlinkingTextEffect effect = target.GetComponent<BlinkingTextEffect>();
                if (effect == null)
                    effect = target.gameObject.AddComponent<BlinkingTextEffect>();
                effect.Target = target;
                effect.ColorA = colorA;
                effect.ColorB = colorB;
                effect.Speed  = speed;
                effect.enabled = true;
            }
        }
    }
}
