/*
 * Harmony postfix on InventoryGui.Show that, the first time the inventory opens, finds the Skills
 * button, attaches the marker built by InventoryButtonMarker and adds a MarkerUpdater to that
 * button. From then on the updater, not this patch, decides visibility: it reads
 * AttributePointsNotice.HasNew for the local player when enabled and every half second.
 * SkillsDialogSetupPatch calls AttributePointsNotice.MarkSeen on the same notice state when the
 * skills screen is set up.
 */
using HarmonyLib;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.Patches.UI
{
    // Puts the new-points marker top-right ON the inventory's Skills button.
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    public static class InventorySkillsMarkerPatch
    {
        /// <summary>
        /// Shared across every Show call. Unity's overloaded == treats a destroyed marker as null,
        /// so if the inventory UI is rebuilt the check below lets the marker be attached again.
        /// </summary>
        private static GameObject _marker;

        private static void Postfix(InventoryGui __instance)
        {
            try
            {
                // Once a marker exists, later Show calls do nothing, so a button never gets a
                // second marker or a second updater.
                if (_marker != null) { return; }

                // Find the button by recursive name search. Avoids hardcoding the Hud path.
                Transform button = FindSkillsButton(__instance.transform);
                if (button == null) { return; }

                // Attach returns the marker hidden; it stays hidden until the updater's first
                // Refresh.
                _marker = InventoryButtonMarker.Attach(button);

                // An updater on the button polls HasNew on a timer so the
                // marker follows the local player's unseen points.
                button.gameObject.AddComponent<MarkerUpdater>().Marker = _marker;
            }
            catch (System.Exception e)
            {
                // Any failure only loses the marker; the exception is logged and the inventory
                // still opens.
                SkillsReworkedPlugin.Log.LogError($"SkillsReworked: inventory Skills marker failed: {e}");
            }
        }

        // The Skills button is named "Skills" and sits directly under "Info".
        private static Transform FindSkillsButton(Transform root)
        {
            // Passing true includes inactive children, so the button is found even if its panel is
            // hidden when Show runs.
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
            {
                // All three checks must hold: a transform named Skills elsewhere, or one without a
                // Button component, is skipped. The first match in hierarchy order wins.
                if (t.name == "Skills" && t.parent != null && t.parent.name == "Info" &&
                    t.GetComponent<Button>() != null)
                {
                    return t;
                }
            }
            return null;
        }

        // Polls the local player's hasNew state and shows or hides the
        // inventory button marker accordingly.
        private sealed class MarkerUpdater : MonoBehaviour
        {
            private const float Interval = 0.5f;

            public GameObject Marker;

            private float _timer;

            /// <summary>
            /// Refreshing on enable means the marker is correct as soon as the button appears,
            /// without waiting up to 0.5 s for the timer.
            /// </summary>
            private void OnEnable() { Refresh(); }

            private void Update()
            {
                // Unscaled time keeps the polling running while the game's time scale is zero.
                _timer += Time.unscaledDeltaTime;
                if (_timer < Interval) { return; }
                _timer = 0f;
                Refresh();
            }

            private void Refresh()
            {
                var show = Player.m_localPlayer != null &&
                           AttributePointsNotice.HasNew(Player.m_localPlayer);
                // SetActive is only called when the state actually changes; with no local player
                // the marker is hidden.
                if (Marker != null && Marker.activeSelf != show)
                {
                    Marker.SetActive(show);
                }

            }
        }
    }
}
