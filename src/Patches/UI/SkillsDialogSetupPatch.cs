using HarmonyLib;
using Jotunn.Managers;
using SkillsReworked.UI.SkillPanel.Admin;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.UI.Gamepad;
using SkillsReworked.UI.SkillPanel;
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.Patches.UI;

[HarmonyPatch(typeof(SkillsDialog), nameof(SkillsDialog.Setup))]
public static class SkillsDialogSetupPatch
{
    private static void Postfix(SkillsDialog __instance, Player player)
    {
        if (__instance == null || player == null)
            return;

        Skills skills = player.GetSkills();
        if (skills == null)
            return;

        // Opening the panel clears the new-points notice behind the inventory marker.
        AttributePointsNotice.MarkSeen(player);

        // Root = outer panel two levels up from the list
        RectTransform panel = null;
        // The list sits in a viewport inside the panel, so the panel is the viewport's parent. Any
        // other hierarchy falls back to the dialog itself.
        if (__instance.m_listRoot.parent is RectTransform viewport && viewport.parent is RectTransform outerPanel) panel = outerPanel;
        if (panel == null) panel = __instance.transform as RectTransform;

        SkillUiController.RootPanel = panel;
        SkillUiController.CurrentDialog = __instance;

        // Common anchor for the badges and control buttons:
        // the SkillsFrame ancestor when present, otherwise the root panel.
        RectTransform uiAnchor = FindAncestor(panel, "SkillsFrame") ?? panel;
        bool usingAuthenticBorder = uiAnchor != panel;

        // The badges and buttons are built once. A destroyed text object, which Unity treats as
        // null, causes a rebuild.
        if (SkillUiController.PointsText == null || SkillUiController.PointsText.gameObject == null)
        {
            Vector2 topRight = new(1f, 1f), bottomRight = new(1f, 0f), bottomLeft = new(0f, 0f), topLeft = new(0f, 1f);

            // Offsets from the anchor's edges, used only when anchoring to SkillsFrame.
            float sideInset = usingAuthenticBorder ? 24f : 0f;
            float badgesYShift = usingAuthenticBorder ? -48f : 0f;
            // These offsets line up the controls with the SkillsFrame border. Against the plain
            // panel they are zero.
            float buttonsYShift = usingAuthenticBorder ? 83f : 0f;

            float cornerBadgeSize = 32f;

            // Number badge pinned to the top-right corner of the panel.
            GameObject pointsBadgeObj = new("SkillsReworked_PointsBadge", typeof(RectTransform), typeof(Image));
            RectTransform badgeRT = pointsBadgeObj.GetComponent<RectTransform>();
            badgeRT.SetParent(uiAnchor, false);
            badgeRT.anchorMin = topRight;
            badgeRT.anchorMax = topRight;
            badgeRT.pivot = topRight;
            badgeRT.anchoredPosition = new Vector2(-sideInset - 5f, badgesYShift + 40f);
            badgeRT.sizeDelta = new Vector2(cornerBadgeSize, cornerBadgeSize);

            Image badgeImg = pointsBadgeObj.GetComponent<Image>();
            badgeImg.sprite = UiSpriteHelper.GetCircleSprite();
            badgeImg.color = GUIManager.Instance.ValheimOrange;

            GameObject pointsTextObj = GUIManager.Instance.CreateText("0", badgeRT, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, GUIManager.Instance.AveriaSerifBold, 16, Color.white, true, Color.black, cornerBadgeSize, cornerBadgeSize, false);
            Text numberText = pointsTextObj.GetComponent<Text>();
            numberText.alignment = TextAnchor.MiddleCenter;
            SkillUiController.PointsText = numberText;
            SkillUiController.PointsBadgeRoot = pointsBadgeObj;

            // Prestige star badge pinned to the top-left corner.
            GameObject prestigeIconObj = new("SkillsReworked_PrestigeIcon", typeof(RectTransform), typeof(Image));
            RectTransform prestigeIconRT = prestigeIconObj.GetComponent<RectTransform>();
            prestigeIconRT.SetParent(uiAnchor, false);
            prestigeIconRT.anchorMin = topLeft;
            prestigeIconRT.anchorMax = topLeft;
            prestigeIconRT.pivot = topLeft;
            prestigeIconRT.anchoredPosition = new Vector2(sideInset + 5f, badgesYShift + 40f);
            prestigeIconRT.sizeDelta = new Vector2(cornerBadgeSize, cornerBadgeSize);

            Image prestigeIconImg = prestigeIconObj.GetComponent<Image>();
            UiSpriteHelper.ApplyWorkbenchLevelStar(prestigeIconImg);

            GameObject prestigeTextObj = GUIManager.Instance.CreateText("0", prestigeIconRT, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, GUIManager.Instance.AveriaSerifBold, 16, Color.black, true, Color.white, cornerBadgeSize, cornerBadgeSize, false);
            Text prestigeText = prestigeTextObj.GetComponent<Text>();
            prestigeText.alignment = TextAnchor.MiddleCenter;
            SkillUiController.PrestigeText = prestigeText;
            SkillUiController.PrestigeIconRoot = prestigeIconObj;

            // Prestige button (bottom right), pinned right above Apply
            string prestigeBtnLabel = Localization.instance.Localize("$m2_sr_btn_prestige");
            GameObject prestigeButton = GUIManager.Instance.CreateButton(prestigeBtnLabel, uiAnchor, bottomRight, bottomRight, Vector2.zero, 80, 28f);
            // The pivot at the right edge keeps the button inside the panel. Its y is 30 above
            // Apply, at -55 against -25.
            PinToEdge(prestigeButton, 1f, new Vector2(-sideInset, buttonsYShift - 55f));
            Button prestigeBtn = prestigeButton.GetComponent<Button>();
            prestigeBtn.onClick.AddListener(SkillUiController.OnPrestigeRequested);
            BlinkingTextEffect prestigeBlink = prestigeButton.AddComponent<BlinkingTextEffect>();
            prestigeBlink.Target = prestigeButton.GetComponentInChildren<Text>();
            prestigeBlink.ColorA = Color.Lerp(Color.white, GUIManager.Instance.ValheimOrange, 0.5f);
            prestigeBlink.ColorB = GUIManager.Instance.ValheimOrange;
            prestigeBlink.Speed = 5f;

            // Rebirth / reset button (bottom left)
            string rebirthBtnLabel = Localization.instance.Localize("$m2_sr_btn_rebirth");
            GameObject rebirthButton = GUIManager.Instance.CreateButton(rebirthBtnLabel, uiAnchor, bottomLeft, bottomLeft, Vector2.zero, 80, 28f);
            PinToEdge(rebirthButton, 0f, new Vector2(sideInset, buttonsYShift - 25f));
            Button rebirthBtn = rebirthButton.GetComponent<Button>();
            rebirthBtn.onClick.AddListener(SkillUiController.OnRebirthOrResetClicked);

            // Apply button (bottom right)
            string applyBtnLabel = Localization.instance.Localize("$m2_sr_btn_apply");
            GameObject applyButton = GUIManager.Instance.CreateButton(applyBtnLabel, uiAnchor, bottomRight, bottomRight, Vector2.zero, 80, 28f);
            PinToEdge(applyButton, 1f, new Vector2(-sideInset, buttonsYShift - 25f));
            Button applyBtn = applyButton.GetComponent<Button>();
            applyBtn.onClick.AddListener(SkillUiController.OnApplyRequested);

            SkillUiController.PrestigeButton = prestigeBtn;
            SkillUiController.RebirthButton = rebirthBtn;
            SkillUiController.ApplyButton = applyBtn;

            // Widths are adjusted after creation, once the localized labels are set.
            SkillUiController.AdjustButtonWidths(new GameObject[] { applyButton, rebirthButton, prestigeButton });

            // Gamepad button hints
            GamepadHints.Bind(applyBtn, "JoyButtonX");
            GamepadHints.Bind(rebirthBtn, "JoyBack");
            GamepadHints.Bind(prestigeBtn, "JoyRStick");
        }

        // Keeps the current selection while auto-scroll is suppressed; otherwise a fresh open
        // starts at the top.
        if (!SkillUiController.SuppressAutoScroll)
        {
            __instance.m_selectionIndex = 0;
        }
        SkillUiController.Initialize(player, SkillUiController.PointsText);

        // Rebuild the grouped skill list on each dialog open, against the game's current order
        SkillListLayout.Build(__instance, skills.GetSkillList());

        // Runs on every open, not just on the first build, against the same anchor.
        AdminEditBar.Sync(uiAnchor);

        // Hide the prestige badge when prestige is disabled
        bool prestigeEnabled = ModConfig.PrestigeEnabled;

        if (SkillUiController.PrestigeIconRoot != null)
            SkillUiController.PrestigeIconRoot.SetActive(prestigeEnabled);

        if (!prestigeEnabled && SkillUiController.PrestigeText != null)
        {
            // Resets the prestige text to 0 while prestige is disabled.
            SkillUiController.PrestigeText.text = "0";
        }
    }

    private static RectTransform FindAncestor(Transform start, string name)
    {
        for (Transform t = start; t != null; t = t.parent)
            if (t.name == name)
                return t as RectTransform;
        return null;
    }

    // Sets the button's horizontal pivot and its position relative to its anchor.
    private static void PinToEdge(GameObject button, float pivotX, Vector2 position)
    {
        RectTransform rt = (RectTransform)button.transform;
        // The pivot's y stays centred; only the horizontal side follows the edge the button is
        // pinned to.
        rt.pivot = new Vector2(pivotX, 0.5f);
        rt.anchoredPosition = position;
    }
}
