/*
 * Harmony postfix on SkillsDialog.Setup that makes the reworked skills screen. The first time it
 * runs, and again whenever the points text has been destroyed, it creates the points badge, the
 * prestige icon and the Apply, Rebirth and Prestige buttons on the dialog frame, and stores them
 * in SkillUiController's static fields. On every Setup it marks new points as seen, records the
 * current dialog and root panel, initialises SkillUiController, rebuilds the skill list through
 * SkillListLayout, syncs the admin bar and shows or hides the prestige icon from config.
 */
using HarmonyLib;
using SeldaTra.UI;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.UI.Gamepad;
using SkillsReworked.UI.LevelHud;
using SkillsReworked.UI.SkillPanel;
using SkillsReworked.UI.SkillPanel.Admin;
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.Patches.UI
{
    // Post-Setup pass that builds our UI: points badge, prestige icon, action
    // buttons, the skill list, the admin bar.
    [HarmonyPatch(typeof(SkillsDialog), nameof(SkillsDialog.Setup))]
    public static class SkillsDialogSetupPatch
    {
        // Walk up from start to the first transform with the given name.
        private static RectTransform FindAncestor(Transform start, string name)
        {
            // Checks start itself first. Returns null if no ancestor matches, or if the match is
            // not a RectTransform.
            for (var t = start; t != null; t = t.parent)
            {
                if (t.name == name) return t as RectTransform;
            }
            return null;
        }

        // Edge buttons keep their text centred and stretch with it, growing inward
        // from the pinned side. Widths are aligned across the rows once everything
        // exists — see SkillUiController.AdjustButtonWidths.
        private static void PinToEdge(GameObject button, float pivotX, Vector2 position)
        {
            var rect = (RectTransform)button.transform;
            // A pivot x of 1 keeps the right edge fixed and a pivot x of 0 keeps the left edge
            // fixed; the y pivot stays centred.
            rect.pivot = new Vector2(pivotX, 0.5f);
            rect.anchoredPosition = position;
        }

        private static void Postfix(SkillsDialog __instance, Player player)
        {
            // Nothing is built for a null dialog or player.
            if (__instance == null || player == null) { return; }

            var skills = player.GetSkills();
            if (skills == null) { return; }

            // Opening the skills screen updates the same notice state that
            // InventorySkillsMarkerPatch polls through HasNew.
            AttributePointsNotice.MarkSeen(player);

            // Remember the dialog currently being set up.
            SkillUiController.CurrentDialog = __instance;

            // Our controls sit on the panel two levels above the list root.
            var listRoot = (RectTransform)__instance.m_listRoot;
            RectTransform parent = listRoot.parent as RectTransform;
            // The root panel is the list root's grandparent. If either level is missing or is not
            // a RectTransform, the dialog's own transform is used instead.
            RectTransform root = parent != null && parent.parent is RectTransform p ? p : null;
            if (root == null)
            {
                // No such panel: the dialog itself is the only background there is.
                root = __instance.transform as RectTransform;
            }
            SkillUiController.RootPanel = root;

            // Prefer a "SkillsFrame" ancestor when the skin has one.
            var frame = FindAncestor(root, "SkillsFrame") ?? root;

            // add our controls on first setup
            if (SkillUiController.PointsText == null || SkillUiController.PointsText.gameObject == null)
            {
                // Anchor the controls to the frame's own corners.
                Vector2 leftPos = new Vector2(0f, 0f);
                Vector2 rightPos = new Vector2(1f, 0f);
                Vector2 rightTopPos = new Vector2(1f, 1f);
                Vector2 leftTopPos = new Vector2(0f, 1f);
                // Only push the icons and the buttons inward when a separate frame
                // was found. Otherwise they sit on the dialog's own edges.
                bool padCustomSkin = frame != root;
                float buttonInset = padCustomSkin ? 24f : 0f;
                float xpButtonsOffset = padCustomSkin ? -48f : 0f;
                // With padding: the icons sit 29 units in from their corner at y = −8, Rebirth and
                // Apply sit 24 in at y = 58, and Prestige at y = 28. Without padding: the icons
                // sit 5 in at y = 40, the buttons are flush at y = −25, and Prestige at y = −55.
                float belowXpTextOffset = padCustomSkin ? 83f : 0f;

                // Points badge in the frame's top-right corner.
                var badgeObject = new GameObject("SkillsReworked_PointsBadge", typeof(RectTransform), typeof(Image));
                var badgeRect = badgeObject.GetComponent<RectTransform>();
                badgeRect.SetParent(frame, false);
                badgeRect.anchorMin = rightTopPos;
                badgeRect.anchorMax = rightTopPos;
                badgeRect.pivot = new Vector2(1f, 1f);
                badgeRect.anchoredPosition = new Vector2(-buttonInset - 5f, xpButtonsOffset + 40f);
                badgeRect.sizeDelta = new Vector2(32f, 32f);
                var badgeImage = badgeObject.GetComponent<Image>();

                // The same shared circle sprite and the theme's orange are used for the badge; its
                // text is drawn in white on top.
                badgeImage.sprite = UiSpriteHelper.GetCircleSprite();
                badgeImage.color = UiTheme.Colors.Orange;
                // The label is a child of the badge, centred and the same 32×32 size, starting at
                // "0" until SkillUiController fills it in.
                SkillUiController.PointsText = UiText.Create(
                    badgeRect, "0",
                    UiPlacement.Center(new Vector2(32f, 32f)),
                    UiTextStyle.Button.WithColor(Color.white));
                SkillUiController.PointsBadgeRoot = badgeObject;

                // Workbench-level prestige star in the top-left corner, mirroring the
                // points badge, stamped with the prestige number.
                var prestigeObject = new GameObject(
                    "SkillsReworked_PrestigeIcon", typeof(RectTransform), typeof(Image));
                var prestigeRect = prestigeObject.GetComponent<RectTransform>();
                prestigeRect.SetParent(frame, false);
                prestigeRect.anchorMin = leftTopPos;
                prestigeRect.anchorMax = leftTopPos;
                prestigeRect.pivot = new Vector2(0f, 1f); // outer corner = top-left
                // Mirrors the badge's offsets on the opposite side of the frame.
                prestigeRect.anchoredPosition = new Vector2(buttonInset + 5f, xpButtonsOffset + 40f);
                prestigeRect.sizeDelta = new Vector2(32f, 32f);
                var prestigeImage = prestigeObject.GetComponent<Image>();
                UiSpriteHelper.ApplyWorkbenchLevelStar(prestigeImage);
                SkillUiController.PrestigeText = UiText.Create(
                    prestigeRect, "0",
                    UiPlacement.Center(new Vector2(32f, 32f)),
                    UiTextStyle.Button.WithColor(Color.black).WithOutline(Color.white));
                SkillUiController.PrestigeIconRoot = prestigeObject;

                // Bottom corners: Rebirth on the left, Apply on the right, Prestige
                // above Apply.
                string prestigeText = Localization.instance.Localize("$m2_sr_btn_prestige");
                var prestigeObj = UiButton.Create(frame, prestigeText, UiPlacement.At(rightPos, new Vector2(80f, 28f)))
                    .gameObject;
                // Apply and Prestige share the right edge and the pivot x of 1. Prestige's y is
                // always 30 less than Apply's.
                PinToEdge(prestigeObj, 1f, new Vector2(-buttonInset, belowXpTextOffset - 55f));
                var prestigeButton = prestigeObj.GetComponent<Button>();
                prestigeButton.onClick.AddListener(SkillUiController.OnPrestigeRequested);

                // The prestige button's label blinks between two shades of orange.
                var blink = prestigeObj.AddComponent<BlinkingTextEffect>();
                // Reads the label text that UiButton.Create placed inside the button.
                blink.Target = prestigeObj.GetComponentInChildren<Text>();
                blink.ColorA = Color.Lerp(Color.white, UiTheme.Colors.Orange, 0.5f);
                blink.ColorB = UiTheme.Colors.Orange;
                blink.Speed = 5f;
                string rebirthText = Localization.instance.Localize("$m2_sr_btn_rebirth");
                var rebirthObj = UiButton.Create(frame, rebirthText, UiPlacement.At(leftPos, new Vector2(80f, 28f)))
                    .gameObject;
                PinToEdge(rebirthObj, 0f, new Vector2(buttonInset, belowXpTextOffset - 25f));
                var rebirthButton = rebirthObj.GetComponent<Button>();
                rebirthButton.onClick.AddListener(SkillUiController.OnRebirthOrResetClicked);

                string applyText = Localization.instance.Localize("$m2_sr_btn_apply");
                var applyObj = UiButton.Create(frame, applyText, UiPlacement.At(rightPos, new Vector2(80f, 28f)))
                    .gameObject;
                PinToEdge(applyObj, 1f, new Vector2(-buttonInset, belowXpTextOffset - 25f));
                var applyButton = applyObj.GetComponent<Button>();
                applyButton.onClick.AddListener(SkillUiController.OnApplyRequested);

                SkillUiController.PrestigeButton = prestigeButton;
                SkillUiController.RebirthButton = rebirthButton;
                // Stored so later code can reach the buttons after this first-build block has run.
                SkillUiController.ApplyButton = applyButton;

                // Give the three buttons matching widths.
                SkillUiController.AdjustButtonWidths(applyObj, rebirthObj, prestigeObj);

                GamepadHints.Bind(applyButton, "JoyButtonX");
                GamepadHints.Bind(rebirthButton, "JoyBack");
                // These bindings are made only on the first build, together with the buttons.
                GamepadHints.Bind(prestigeButton, "JoyRStick");
            }

            // re-anchor to top-left after vanilla setup reset scroll.
            if (!SkillUiController.SuppressAutoScroll)
            {
                __instance.m_selectionIndex = 0;
            }

            // These three calls run on every Setup, not only the first. The list is rebuilt from
            // the player's current skills each time.
            SkillUiController.Initialize(player, SkillUiController.PointsText);
            SkillListLayout.Build(__instance, skills.GetSkillList());
            AdminEditBar.Sync(frame);

            bool prestigeIconEnabled = ModConfig.PrestigeEnabled;
            // The icon may be missing if building it failed earlier, hence the null check.
            if (SkillUiController.PrestigeIconRoot != null)
                SkillUiController.PrestigeIconRoot.SetActive(prestigeIconEnabled);

            if (!prestigeIconEnabled && SkillUiController.PrestigeText != null)
            {
                // Disabling prestige also resets the stored label to "0", so stale text is not
                // shown if the icon comes back.
                SkillUiController.PrestigeText.text = "0";
            }
        }
    }
}
