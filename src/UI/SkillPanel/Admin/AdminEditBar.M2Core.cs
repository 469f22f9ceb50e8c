/*
 * Builds and drives the admin edit mode's controls over the skill frame. Sync is called repeatedly
 * with the frame. It builds the bar on first use and shows or hides it from
 * SkillListLayout.IsAdminMode. While the mode is on, it hides the regular buttons and the points
 * badge and lays Apply and Discard over the regular buttons' rects. Apply opens a confirmation
 * dialog listing AdminAssignmentSession.Describe lines. Confirming calls
 * AttributeConfigWriter.Apply and reports the result to the local player. A watcher component on
 * the frame discards the draft whenever availability is lost.
 */
using System.Collections.Generic;
using System.Linq;
using M2Core.UI;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.UI.Dialogs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SkillsReworked.UI.SkillPanel.Admin
{
    /// <summary>
    /// Owns the admin edit mode's buttons and the summary of what would change. All three
    /// are built once, parented under the frame beside the skill list, and hidden when the
    /// mode is off. The points badge and the apply/rebirth/prestige buttons are hidden while
    /// the mode is on rather than deleted.
    /// </summary>
    public static class AdminEditBar
    {
        /// <summary>
        /// Caps the change lines shown in the dialog. For example, 11 changes show 8 lines plus one
        /// "more" line formatted with 3.
        /// </summary>
        private const int MaxSummaryLines = 8;
        private const float DialogWidth = 400f;
        private const float TextWidth = 340f;
        private const float TextTop = 20f;
        /// <summary>
        /// Vertical space reserved at the bottom of the dialog for its buttons, added below the
        /// text height in FitDialogToText.
        /// </summary>
        private const float ButtonArea = 75f;
        /// <summary>
        /// Lower bound for the dialog text's height. It is also the initial width given to the
        /// Apply and Discard buttons, before CopyGeometry overwrites their size.
        /// </summary>
        private const float MinTextHeight = 80f;

        /// <summary>
        /// A null _root means Build has not run.
        /// </summary>
        private static GameObject _root;
        private static Button _apply;
        private static Button _discard;
        private static Text _unresolved;
        private static GameObject _dialog;
        private static Text _dialogLabel;

        /// <summary>Creates the bar once and keeps its visibility in step.</summary>
        public static void Sync(RectTransform frame)
        {
            if (frame == null)
            {
                return;
            }

            // Unity's null check is also true once the object has been destroyed, so a bar
            // destroyed along with its frame is rebuilt on the next Sync.
            if (_root == null)
            {
                Build(frame);
            }

            bool show = SkillListLayout.IsAdminMode;
            _root.SetActive(show);
            // When the mode is off, only the bar and the dialog are hidden, so a confirmation left
            // open does not stay on screen.
            if (!show)
            {
                if (_dialog != null)
                {
                    _dialog.SetActive(false);
                }

                return;
            }

            // Points and the reset family have nothing to say about a layout being assembled.
            foreach (Button button in new[] { SkillUiController.ApplyButton, SkillUiController.RebirthButton, SkillUiController.PrestigeButton })
            {
                if (button != null)
                {
                    button.gameObject.SetActive(false);
                }
            }

            if (SkillUiController.PointsBadgeRoot != null)
            {
                SkillUiController.PointsBadgeRoot.SetActive(false);
            }

            // Apply takes the place of the normal Apply button, and Discard the place of the
            // Rebirth button, copying their current geometry every frame.
            CopyGeometry(SkillUiController.ApplyButton, _apply);
            CopyGeometry(SkillUiController.RebirthButton, _discard);
            RefreshUnresolved();
        }

        /// <summary>
        /// Anchors, pivot, size and anchored position together define a RectTransform's rect within
        /// its parent, so copying all five reproduces the source's layout inside the target's
        /// parent. Nothing happens if either button is missing.
        /// </summary>
        private static void CopyGeometry(Button from, Button to)
        {
            if (from == null || to == null)
            {
                return;
            }

            RectTransform a = (RectTransform)from.transform;
            RectTransform b = (RectTransform)to.transform;
            b.anchorMin = a.anchorMin;
            b.anchorMax = a.anchorMax;
            b.pivot = a.pivot;
            b.sizeDelta = a.sizeDelta;
            b.anchoredPosition = a.anchoredPosition;
        }

        private static void RefreshUnresolved()
        {
            // The warning is shown only while unresolved entries exist, and its text is filled in
            // only then.
            var unresolved = AttributeMappingService.GetUnresolvedEntries();
            _unresolved.gameObject.SetActive(unresolved.Count > 0);

            if (unresolved.Count == 0)
            {
                return;
            }

            // Quotes at most four entries. For example, six entries give the first four followed
            // by an ellipsis.
            string names = string.Join(", ", unresolved.Take(4).Select(entry => "'" + entry.Text + "'"));
            if (unresolved.Count > 4)
            {
                names += " …";
            }

            _unresolved.text = string.Format(Localization.instance.Localize("$m2_sr_admin_unresolved"), names);
        }

        private static void Build(RectTransform frame)
        {
            // The root stretches over the whole frame with zero offsets, so child placements are
            // relative to the frame's edges.
            _root = new GameObject("SkillsReworked_AdminBar", typeof(RectTransform));
            RectTransform root = (RectTransform)_root.transform;
            root.SetParent(frame, false);
            root.anchorMin = Vector2.zero;
            root.anchorMax = Vector2.one;
            root.offsetMin = Vector2.zero;
            root.offsetMax = Vector2.zero;

            // Discard empties the whole draft, then asks the controller for a soft refresh so the
            // view matches the emptied draft.
            GameObject discardButton = UiButton.Create(root, Localization.instance.Localize("$m2_sr_admin_discard"),
                UiPlacement.At(Vector2.zero, new Vector2(MinTextHeight, 28f))).gameObject;
            _discard = discardButton.GetComponent<Button>();
            _discard.onClick.AddListener(() =>
            {
                AdminAssignmentSession.Discard();
                SkillUiController.RefreshDialogSoft();
            });

            GameObject applyButton = UiButton.Create(root, Localization.instance.Localize("$m2_sr_btn_apply"),
                UiPlacement.At(new Vector2(1f, 0f), new Vector2(MinTextHeight, 28f))).gameObject;
            _apply = applyButton.GetComponent<Button>();
            // Apply never writes anything itself; it only opens the confirmation.
            _apply.onClick.AddListener(ShowConfirmation);

            _unresolved = UiText.Create(root, string.Empty,
                UiPlacement.At(new Vector2(0.5f, 1f), new Vector2(380f, TextTop), new Vector2(0f, -30f)),
                UiTextStyle.Button.WithSize(14).WithColor(new Color(1f, 0.35f, 0.3f, 1f)));
            // With raycasts off, the warning text does not catch clicks or drags meant for what
            // lies beneath it.
            _unresolved.raycastTarget = false;

            // Checked every frame rather than wired to leaving, because going inactive is not
            // the only way the conditions stop holding.
            if (frame.GetComponent<AvailabilityWatcher>() == null)
            {
                // The component check stops a rebuilt bar from adding a second watcher to the same
                // frame.
                frame.gameObject.AddComponent<AvailabilityWatcher>();
            }
        }

        private static void ShowConfirmation()
        {
            // An empty draft gets a centre-screen message instead of a dialog.
            if (AdminAssignmentSession.ChangeCount == 0)
            {
                Player player = Player.m_localPlayer;
                if (player != null)
                {
                    player.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$m2_sr_admin_no_changes"));
                }

                return;
            }

            // The dialog is created once and reused. Its cancel callback only hides it and leaves
            // the draft intact.
            if (_dialog == null)
            {
                // Falls back to the front UI root when the skill panel's root is unavailable.
                RectTransform parent = SkillUiController.RootPanel != null ? SkillUiController.RootPanel : UiRoot.Front;
                ConfirmationDialogFactory.DialogReferences dialog = ConfirmationDialogFactory.Create(
                    "SkillsReworked_AdminConfirm", parent, new Vector2(DialogWidth, 175f),
                    string.Empty, TextWidth, MinTextHeight, OnConfirm, () => _dialog.SetActive(false));

                _dialog = dialog.Root;
                _dialogLabel = dialog.Label;
                // Lines wrap at the fixed text width; the dialog then grows to the wrapped height.
                _dialogLabel.horizontalOverflow = HorizontalWrapMode.Wrap;
            }

            List<string> lines = AdminAssignmentSession.Describe();
            // Excess lines are summarised, never dropped silently.
            List<string> shown = new List<string> { Localization.instance.Localize("$m2_sr_admin_confirm_title"), string.Empty };
            shown.AddRange(lines.Take(MaxSummaryLines));

            if (lines.Count > MaxSummaryLines)
            {
                shown.Add(string.Format(Localization.instance.Localize("$m2_sr_admin_more"), lines.Count - MaxSummaryLines));
            }

            shown.Add(string.Empty);
            shown.Add(Localization.instance.Localize("$m2_sr_admin_warning"));
            _dialogLabel.text = string.Join("\n", shown);

            // Sizing runs after the text is set, because the preferred height depends on that
            // text.
            FitDialogToText();

            _dialog.SetActive(true);
        }

        /// <summary>
        /// Makes the dialog the size of its text plus the buttons' reserved band.
        /// </summary>
        private static void FitDialogToText()
        {
            RectTransform label = _dialogLabel.rectTransform;
            // The top pivot makes the label grow downward from its anchored position, which sits
            // TextTop units below its anchor.
            label.pivot = new Vector2(0.5f, 1f);
            label.anchoredPosition = new Vector2(0f, -TextTop);
            label.sizeDelta = new Vector2(TextWidth, MinTextHeight);

            // The fixed width is set first so the preferred height is measured against it.
            float preferred = LayoutUtility.GetPreferredHeight(label);
            // For example, a preferred height of 130 gives a dialog height of 20 + 130 + 75 = 225.
            // A preferred height of 50 is raised to 80, giving 175, the height the dialog is
            // created with.
            float textHeight = Mathf.Max(MinTextHeight, preferred);
            label.sizeDelta = new Vector2(TextWidth, textHeight);
            ((RectTransform)_dialog.transform).sizeDelta = new Vector2(DialogWidth, TextTop + textHeight + ButtonArea);
        }

        private static void OnConfirm()
        {
            // The dialog is hidden before applying, so it closes whatever the result.
            _dialog.SetActive(false);

            AttributeConfigWriter.Result result = AttributeConfigWriter.Apply();
            string key;
            switch (result)
            {
                case AttributeConfigWriter.Result.Applied:
                    key = "$m2_sr_admin_applied";
                    break;
                case AttributeConfigWriter.Result.NotAdmin:
                    key = "$m2_sr_admin_not_admin";
                    break;
                // Every other result, including NothingChanged, uses the "nothing changed"
                // message.
                default:
                    key = "$m2_sr_admin_nothing_changed";
                    break;
            }

            Player player = Player.m_localPlayer;
            if (player != null)
            {
                player.Message(MessageHud.MessageType.Center, Localization.instance.Localize(key));
            }

            // Only NothingChanged triggers a soft refresh here; Applied and NotAdmin leave the
            // view as it is.
            if (result == AttributeConfigWriter.Result.NothingChanged)
            {
                SkillUiController.RefreshDialogSoft();
            }
        }

        /// <summary>
        /// Clears the draft when the mode stops being usable for any reason — `nocheats`,
        /// leaving debug mode, or the setting being turned off — rather than carrying unsent
        /// changes on.
        /// </summary>
        private class AvailabilityWatcher : MonoBehaviour
        {
            /// <summary>
            /// Availability seen on the previous frame. It is seeded in OnEnable, so enabling the
            /// component does not count as a change.
            /// </summary>
            private bool _last;

            private void OnEnable()
            {
                _last = AdminAssignmentSession.IsAvailable;
            }

            private void Update()
            {
                bool available = AdminAssignmentSession.IsAvailable;
                // Acts only on transitions: losing availability discards the draft and refreshes,
                // while regaining it only refreshes.
                if (available == _last)
                {
                    return;
                }

                _last = available;
                if (!available)
                {
                    AdminAssignmentSession.Discard();
                }

                SkillUiController.RefreshDialogSoft();
            }
        }
    }
}
