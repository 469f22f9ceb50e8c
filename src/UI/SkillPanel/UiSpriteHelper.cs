/*
 * Supplies shared sprites for the skill panel: a white anti-aliased disk generated once in code,
 * and the star look of the crafting panel's level indicator, read from the game's inventory UI and
 * copied onto any Image. Both are held in static fields, so every caller shares one texture and
 * one captured star style. The star lookup happens on the first ApplyWorkbenchLevelStar call and
 * is attempted only that once. If it fails, that call and every later one paint a plain orange
 * block instead.
 */
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.UI.SkillPanel
{
    public static class UiSpriteHelper
    {
        private static bool _cached;

        private static Sprite _workbenchStarSprite;
        private static Image.Type _workbenchStarType;
        private static float _workbenchStarPPU;
        private static bool _workbenchStarPreserveAspect;
        private static Material _workbenchStarMaterial;

        // Anti-aliased white disk sprite, created on first use.
        private static Sprite _circleSprite;

        public static Sprite GetCircleSprite()
        {
            // Every call after the first returns this same sprite, so all callers share one
            // texture.
            if (_circleSprite != null)
                return _circleSprite;

            // 128x128 RGBA with an anti-aliased solid disk inscribed in it.
            // Bilinear filtering keeps the edge smooth even at a few pixels
            // per texel of output.
            var tex = new Texture2D(128, 128, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;

            const int texSize = 128;
            // A center of 63.5 falls between the two middle texels, 63 and 64, which keeps the
            // disk symmetric on both axes.
            const float center = (texSize - 1) * 0.5f;
            const float radius = center - 1f; // 1px breathing margin

            for (int v = 0; v < texSize; v++)
            {
                for (int u = 0; u < texSize; u++)
                {
                    float du = u - center;
                    float dv = v - center;
                    // With center 63.5 and radius 62.5, the alpha below works out to 64 − dist
                    // clamped to 0..1, so pixels up to 63 texels from the center are opaque. For
                    // example, edge-midpoint pixel (0, 63) sits about 63.5 away and gets alpha
                    // 0.5, while corner pixel (0, 0) at about 89.8 is fully transparent.
                    float dist = Mathf.Sqrt(du * du + dv * dv);

                    // 1px anti-aliasing ramp just outside the radius.
                    float alpha = Mathf.Clamp01(radius + 1.5f - dist);
                    tex.SetPixel(u, v, new Color(1f, 1f, 1f, alpha));
                }
            }
            // Uploads the pixels without building mipmaps and drops the CPU-side copy, so the
            // texture can no longer be read or edited with SetPixel afterwards.
            tex.Apply(false, true);

            // The sprite covers the full 128×128 area, transparent corners included, with its
            // pivot in the middle and 100 pixels per unit.
            _circleSprite = Sprite.Create(
                tex,
                new Rect(0f, 0f, texSize, texSize),
                new Vector2(0.5f, 0.5f),
                100f // pixelsPerUnit
            );

            return _circleSprite;
        }

        // ─────────────────────────────────────────────────────────────────
        // Copy the "InventoryGui → crafting → Level" Image visuals onto our widgets.
        // ─────────────────────────────────────────────────────────────────
        public static void ApplyWorkbenchLevelStar(Image target)
        {
            if (target == null)
                return;

            CacheWorkbenchStarOnce();

            // The sprite is non-null only when the one-time lookup found an Image. Its type,
            // multiplier, aspect flag and material are applied together so the star renders like
            // the source.
            if (_workbenchStarSprite != null)
            {
                target.sprite = _workbenchStarSprite;
                target.type = _workbenchStarType;
                target.pixelsPerUnitMultiplier = _workbenchStarPPU;
                target.preserveAspect = _workbenchStarPreserveAspect;
                target.material = _workbenchStarMaterial;

                // Native star sprite is already orange + shaped; keep the
                // host color neutral so vertex tints don't desaturate it.
                target.color = Color.white;
            }
            else
            {
                // Fallback: plain orange fill
                target.sprite = null;
                // An Image with no sprite draws a solid rectangle, so this branch yields a plain
                // block in the game's orange.
                target.type = Image.Type.Sliced;
                target.preserveAspect = false;
                target.color = GUIManager.Instance.ValheimOrange;
            }
        }

        private static void CacheWorkbenchStarOnce()
        {
            if (_cached)
                return;

            // This flag is set before any lookup, so a failed search is not repeated on later
            // calls. In that case the star fields stay at their defaults and every caller gets the
            // orange fallback.
            _cached = true;

            InventoryGui inv = InventoryGui.instance;
            if (inv == null)
            {
                Jotunn.Logger.LogWarning("[SkillsReworked.UI.SkillPanel.UiSpriteHelper] InventoryGui.instance is null");
                return;
            }

            RectTransform crafting = inv.m_crafting;
            if (crafting == null)
            {
                Jotunn.Logger.LogWarning("[SkillsReworked.UI.SkillPanel.UiSpriteHelper] InventoryGui.m_crafting is null");
                return;
            }

            // Find checks only a direct child path. The loop below falls back to every descendant,
            // inactive ones included, and takes the first one named Level in hierarchy order.
            Transform craftingChild = crafting.Find("Level");
            if (craftingChild == null)
            {
                // Fallback: search all transforms
                foreach (var t in crafting.GetComponentsInChildren<Transform>(true))
                {
                    if (t.name == "Level")
                    {
                        craftingChild = t;
                        break;
                    }
                }
            }

            if (craftingChild == null)
            {
                Jotunn.Logger.LogWarning("[SkillsReworked.UI.SkillPanel.UiSpriteHelper] Could not find 'Level' under InventoryGui.m_crafting");
                return;
            }

            Image levelImage = craftingChild.GetComponent<Image>();
            if (levelImage == null)
            {
                Jotunn.Logger.LogWarning("[SkillsReworked.UI.SkillPanel.UiSpriteHelper] 'Level' does not have an Image component");
                return;
            }

            // Only the current values are copied, so later changes to the source Image are not
            // picked up by the cache.
            _workbenchStarSprite = levelImage.sprite;
            _workbenchStarType = levelImage.type;
            _workbenchStarPPU = levelImage.pixelsPerUnitMultiplier;
            _workbenchStarPreserveAspect = levelImage.preserveAspect;
            _workbenchStarMaterial = levelImage.material;
        }
    }
}
