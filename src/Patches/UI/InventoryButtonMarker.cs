/*
 * Builds the small marker image for the inventory's Skills button. The marker starts hidden,
 * ignores clicks, and uses one circle sprite drawn pixel by pixel the first time a marker is made
 * and reused by every later marker.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.Patches.UI
{
    // Orange circle marker with a dark rim, anchored to a button's
    // top-right corner. Builds a single shared procedural circle sprite
    // on first use.
    internal static class InventoryButtonMarker
    {
        private const string MarkerName = "SkillsReworked_Marker";
        private const int TextureSize = 32;
        private static Sprite _sprite;
        private static readonly Color Fill = new Color(1f, 0.64f, 0.25f, 1f);  // orange #FFA340
        private static readonly Color Rim = new Color(0.16f, 0.1f, 0.05f, 1f); // warm dark brown

        public static GameObject Attach(Transform button)
        {
            // The marker is a child of the button, so it moves and hides with it.
            var go = new GameObject(MarkerName, typeof(RectTransform), typeof(Image));
            var rect = (RectTransform)go.transform;
            rect.SetParent(button, false);
            rect.anchorMin = new Vector2(1f, 1f);
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            // With the anchor at the top-right corner and a centred pivot, the 14×14 marker's
            // centre sits 14 units left and 14 down, leaving a 7-unit gap to both edges.
            rect.anchoredPosition = new Vector2(-14f, -14f);
            rect.sizeDelta = new Vector2(14f, 14f);

            var image = go.GetComponent<Image>();
            image.sprite = GetSprite();
            // Without this the marker would catch clicks aimed at the button under it.
            image.raycastTarget = false;
            go.SetActive(false);
            return go;
        }

        private static Sprite GetSprite()
        {
            // Later calls reuse the cached sprite instead of building another texture.
            if (_sprite != null) { return _sprite; }

            var tex = new Texture2D(TextureSize, TextureSize, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            // For a 32-pixel texture: centre = 15.5 and radius = 12.5.
            float center = (TextureSize - 1) / 2f;
            float radius = center - 3f;  // the outer 3px are rim

            for (int y = 0; y < TextureSize; y++)
            {
                for (int x = 0; x < TextureSize; x++)
                {
                    float d = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    // The blend factor is d − 12, clamped to 0..1: pixels up to 12 from the centre
                    // are pure fill, pixels 13 or more away are pure rim, and the pixel between
                    // them is mixed.
                    Color c = Color.Lerp(Fill, Rim, Mathf.Clamp01(d - radius + 0.5f));
                    // Alpha is 16 − d, clamped to 0..1: opaque up to 15 from the centre, invisible
                    // from 16 on, so the circle edge is smoothed and the texture corners (d ≈
                    // 21.9) are transparent.
                    c.a = Mathf.Clamp01(center - d + 0.5f);
                    tex.SetPixel(x, y, c);
                }
            }
            // Apply uploads the pixels set above; without it the sprite would not show them.
            tex.Apply();

            // The rect covers the whole texture and the pivot is its centre.
            _sprite = Sprite.Create(tex, new Rect(0, 0, TextureSize, TextureSize), new Vector2(0.5f, 0.5f));
            return _sprite;
        }
    }
}
