// An unread-notice marker on the inventory's own Skills button.

using HarmonyLib;
using SkillsReworked.Systems.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.Patches.UI;

/// <summary>
/// Attaches the marker on the first inventory open that finds the button. Later opens only return
/// early.
/// </summary>
[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
public static class InventorySkillsMarkerPatch
{
    private static GameObject _marker;

    private static void Postfix(InventoryGui __instance)
    {
        try
        {
            if (_marker != null)
            {
                // The marker and its updater are created once, and the cached reference blocks
                // duplicates.
                return;
            }

            Transform button = FindSkillsButton(__instance.transform);
            if (button == null)
            {
                return;
            }

            _marker = InventoryButtonMarker.Attach(button);
            // The updater sits on the button, so it runs only while the button is active, that is
            // while the inventory is shown.
            button.gameObject.AddComponent<MarkerUpdater>().Marker = _marker;
        }
        catch (System.Exception ex)
        {
            // Errors are logged and swallowed so a layout change cannot break opening the
            // inventory.
            Jotunn.Logger.LogError("SkillsReworked: inventory Skills marker failed: " + ex);
        }
    }

    private static Transform FindSkillsButton(Transform root)
    {
        foreach (Transform candidate in root.GetComponentsInChildren<Transform>(true))
        {
            // Matches by name, by an "Info" parent and by a Button component, so another "Skills"
            // object elsewhere is not picked.
            if (candidate.name == "Skills" && candidate.parent != null && candidate.parent.name == "Info"
                && candidate.GetComponent<Button>() != null)
            {
                return candidate;
            }
        }

        return null;
    }

    // Shows or hides the marker while the inventory is open, rechecking
    // periodically since the notice clears when the skill panel is opened.
    private sealed class MarkerUpdater : MonoBehaviour
    {
        private const float Interval = 0.5f;

        public GameObject Marker;
        private float _timer;

        private void OnEnable()
        {
            // Refreshes at once on enable so the first frame after opening is already correct.
            Refresh();
        }

        private void Update()
        {
            // Unscaled time keeps the refresh going when time scale is zero.
            _timer += Time.unscaledDeltaTime;
            if (_timer < Interval)
            {
                return;
            }

            _timer = 0f;
            Refresh();
        }

        private void Refresh()
        {
            bool show = Player.m_localPlayer != null && AttributePointsNotice.HasNew(Player.m_localPlayer);
            // Toggles only on change to avoid a needless SetActive every half second.
            if (Marker != null && Marker.activeSelf != show)
            {
                Marker.SetActive(show);
            }
        }
    }
}

internal static class InventoryButtonMarker
{
    private const string MarkerName = "SkillsReworked_Marker";
    private const int TextureSize = 32;
    private const float BadgeSize = 14f;
    private const float EdgeOffset = -14f;
    private static readonly Color Fill = new(1f, 0.64f, 0.25f, 1f);
    private static readonly Color Rim = new(0.16f, 0.1f, 0.05f, 1f);

    private static Sprite _sprite;

    public static GameObject Attach(Transform button)
    {
        GameObject go = new(MarkerName, typeof(RectTransform), typeof(Image));
        RectTransform rect = (RectTransform)go.transform;
        rect.SetParent(button, false);
        rect.anchorMin = new Vector2(1f, 1f);
        rect.anchorMax = new Vector2(1f, 1f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        // Anchored to the button's top-right corner and pulled 14 units inward on both axes.
        rect.anchoredPosition = new Vector2(EdgeOffset, EdgeOffset);
        rect.sizeDelta = new Vector2(BadgeSize, BadgeSize);

        Image image = go.GetComponent<Image>();
        image.sprite = GetSprite();
        // The marker ignores raycasts so clicks still reach the button underneath.
        image.raycastTarget = false;

        // Starts hidden; MarkerUpdater decides visibility.
        go.SetActive(false);
        return go;
    }

    // Procedural round dot, generated once and cached for the whole session.
    private static Sprite GetSprite()
    {
        if (_sprite != null)
        {
            return _sprite;
        }

        Texture2D texture = new(TextureSize, TextureSize, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Bilinear
        };

        // Pixel centres sit at integer coordinates, so for 32 pixels the centre is 15.5 and the
        // radius 15.5.
        Vector2 center = new(TextureSize / 2f - 0.5f, TextureSize / 2f - 0.5f);
        const float radius = TextureSize / 2f - 0.5f;
        const float borderThickness = 3f;
        float innerRadius = radius - borderThickness;

        for (int y = 0; y < TextureSize; y++)
        {
            for (int x = 0; x < TextureSize; x++)
            {
                float dist = Vector2.Distance(new Vector2(x, y), center);

                // Blends from fill to rim over about one pixel around innerRadius 12.5, which
                // gives a 3-pixel rim.
                Color color = Color.Lerp(Fill, Rim, Mathf.Clamp01(dist - innerRadius + 0.5f));
                // Alpha fades over one pixel at the edge, so distance 15.5 gives 0.5 and 16 gives
                // 0.
                color.a = Mathf.Clamp01(radius - dist + 0.5f);
                texture.SetPixel(x, y, color);
            }
        }

        texture.Apply();
        _sprite = Sprite.Create(texture, new Rect(0, 0, TextureSize, TextureSize), new Vector2(0.5f, 0.5f));
        return _sprite;
    }
}
