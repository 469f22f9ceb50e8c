using SkillsReworked.Systems.Attributes;
using SkillsReworked.UI;
using SkillsReworked.UI.Dialogs;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.UI.SkillPanel.Admin
{
    /// <summary>
    /// Replaces the player's Apply and Rebirth or Prestige buttons with admin actions while an
    /// editing session is open, and lists a sample of the attribute mapping entries that could
    /// not be resolved.
    ///
    /// The admin buttons copy the geometry of the game's own buttons, so they appear where the
    /// layout put those. Apply asks for confirmation before the pending changes are written.
    /// </summary>
    public static class AdminEditBar
    {
        /// <summary>
        /// The popup lists at most this many summary lines and folds the rest into a "more" line.
        /// This keeps the dialog height bounded.
        /// </summary>
        private const int MaxSummaryLines = 8;

        private static GameObject _root;
        private static Button _apply;
        private static Button _discard;
        private static Text _unresolved;
        private static GameObject _dialog;
        private static Text _dialogLabel;

        // Summary line count is capped in ShowConfirmation so this height is predictable and the
        // confirmation window does not vary constantly in size.
        private const float DialogWidth = 400f;
        private const float TextWidth = 340f;
        private const float TextTop = 20f;
        private const float ButtonArea = 75f;
        private const float MinTextHeight = 80f;

        public static void Sync(RectTransform frame)
        {
            if (frame == null)
            {
                return;
            }

            if (_root == null)
            {
                Build(frame);
            }

            // Checked on every Sync, so leaving admin mode hides the bar and any open confirmation
            // at once.
            bool active = SkillListLayout.IsAdminMode;
            _root.SetActive(active);

            if (active == false)
            {
                if (_dialog != null) _dialog.SetActive(false);
                return;
            }

            // The player's buttons give way to the admin actions in this space.
            foreach (Button action in new[] { SkillUiController.ApplyButton, SkillUiController.RebirthButton, SkillUiController.PrestigeButton })
            {
                // Hidden only while admin mode is active; this method never turns them back on.
                if (action != null) action.gameObject.SetActive(false);
            }

            if (SkillUiController.PointsBadgeRoot != null) SkillUiController.PointsBadgeRoot.SetActive(false);

            // Copying the geometry keeps Apply and Discard exactly where the player's Apply and
            // Rebirth buttons sit.
            CopyGeometry(SkillUiController.ApplyButton, _apply);
            // Discard takes the Rebirth button's slot. The Prestige slot is hidden and left empty.
            CopyGeometry(SkillUiController.RebirthButton, _discard);

            RefreshUnresolved();
        }

        private static void CopyGeometry(Button from, Button to)
        {
            if (from == null || to == null)
            {
                return;
            }

            RectTransform source = (RectTransform)from.transform;
            RectTransform target = (RectTransform)to.transform;
            target.anchorMin = source.anchorMin;
            target.anchorMax = source.anchorMax;
            target.pivot = source.pivot;
            target.sizeDelta = source.sizeDelta;
            target.anchoredPosition = source.anchoredPosition;
        }

        private static void RefreshUnresolved()
        {
            System.Collections.Generic.IReadOnlyList<AttributeMappingService.UnresolvedEntry> unresolved =
                AttributeMappingService.GetUnresolvedEntries();

            // With no unresolved entries the notice is hidden and its previous text is left in
            // place.
            _unresolved.gameObject.SetActive(unresolved.Count > 0);
            if (unresolved.Count == 0)
            {
                return;
            }

            System.Collections.Generic.IEnumerable<string> quoted =
                System.Linq.Enumerable.Select(System.Linq.Enumerable.Take(unresolved, 4), e => "'" + e.Text + "'");
            string sample = string.Join(", ", quoted);
            if (unresolved.Count > 4)
            {
                sample += " …";
            }

            _unresolved.text = string.Format(Localization.instance.Localize("$m2_sr_admin_unresolved"), sample);
        }

        private static void Build(RectTransform frame)
        {
            _root = new GameObject("SkillsReworked_AdminBar", typeof(RectTransform));
            RectTransform bar = (RectTransform)_root.transform;
            // Stretched to fill the frame with zero offsets, so copied anchors give the same
            // screen positions as the original buttons.
            bar.SetParent(frame, false);
            bar.anchorMin = Vector2.zero;
            bar.anchorMax = Vector2.one;
            bar.offsetMin = Vector2.zero;
            bar.offsetMax = Vector2.zero;

            // Positions are overwritten on every Sync, so these only create the controls.
            GameObject discard = GUIManager.Instance.CreateButton(
                Localization.instance.Localize("$m2_sr_admin_discard"),
                bar,
                Vector2.zero,
                Vector2.zero,
                Vector2.zero,
                MinTextHeight,
                28f);
            _discard = discard.GetComponent<Button>();
            // Clears both pending maps with no confirmation, then soft-refreshes the panel so rows
            // drop their gold state.
            _discard.onClick.AddListener(() =>
            {
                AdminAssignmentSession.Discard();
                SkillUiController.RefreshDialogSoft();
            });

            GameObject apply = GUIManager.Instance.CreateButton(
                Localization.instance.Localize("$m2_sr_btn_apply"),
                bar,
                new Vector2(1f, 0f),
                new Vector2(1f, 0f),
                Vector2.zero,
                MinTextHeight,
                28f);
            _apply = apply.GetComponent<Button>();
            _apply.onClick.AddListener(ShowConfirmation);

            // Top-anchored so the notice stays at a fixed line near the top of the frame.
            GameObject notice = GUIManager.Instance.CreateText(
                string.Empty,
                bar,
                new Vector2(0.5f, 1f),
                new Vector2(0.5f, 1f),
                new Vector2(0f, -30f),
                GUIManager.Instance.AveriaSerifBold,
                14,
                new Color(1f, 0.35f, 0.3f, 1f),
                true,
                Color.black,
                380f,
                20f,
                false);
            _unresolved = notice.GetComponent<Text>();
            _unresolved.alignment = TextAnchor.MiddleCenter;
            _unresolved.raycastTarget = false;

            // Added only once per frame object, so rebuilding the bar does not stack watchers.
            if (frame.GetComponent<AvailabilityWatcher>() == null)
            {
                frame.gameObject.AddComponent<AvailabilityWatcher>();
            }
        }

        private static void ShowConfirmation()
        {
            // With nothing pending, the player gets a centre message and no dialog is opened.
            if (AdminAssignmentSession.ChangeCount == 0)
            {
                Player player = Player.m_localPlayer;
                if (player != null) player.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$m2_sr_admin_no_changes"));
                return;
            }

            if (_dialog == null)
            {
                // Parented to the skills panel when it exists, otherwise to Jotunn's front GUI
                // layer. The dialog is created once and reused.
                RectTransform parent = SkillUiController.RootPanel != null
                    ? SkillUiController.RootPanel
                    : (RectTransform)GUIManager.CustomGUIFront.transform;

                ConfirmationDialogFactory.DialogReferences dialog = ConfirmationDialogFactory.Create(
                    "SkillsReworked_AdminConfirm",
                    parent,
                    new Vector2(DialogWidth, 175f),
                    string.Empty,
                    TextWidth,
                    MinTextHeight,
                    OnConfirm,
                    () => _dialog.SetActive(false));
                _dialog = dialog.Root;
                _dialogLabel = dialog.Label;

                // Forces wrapping, so long skill names grow the height that FitDialogToText
                // measures instead of running past the width.
                _dialogLabel.horizontalOverflow = HorizontalWrapMode.Wrap;
            }

            System.Collections.Generic.List<string> summary = AdminAssignmentSession.Describe();
            System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>
            {
                Localization.instance.Localize("$m2_sr_admin_confirm_title"),
                string.Empty
            };

            // The header takes two lines and the footer takes two more, plus at most
            // MaxSummaryLines changes and one overflow line.
            lines.AddRange(System.Linq.Enumerable.Take(summary, MaxSummaryLines));
            if (summary.Count > MaxSummaryLines)
            {
                lines.Add(string.Format(Localization.instance.Localize("$m2_sr_admin_more"), summary.Count - MaxSummaryLines));
            }

            lines.Add(string.Empty);
            lines.Add(Localization.instance.Localize("$m2_sr_admin_warning"));
            _dialogLabel.text = string.Join("\n", lines);

            FitDialogToText();
            _dialog.SetActive(true);
        }

        private static void FitDialogToText()
        {
            RectTransform label = _dialogLabel.rectTransform;
            // The label is reset to the minimum size before measuring, so the preferred height
            // reflects this text and not the previous one.
            label.pivot = new Vector2(0.5f, 1f);
            label.anchoredPosition = new Vector2(0f, -TextTop);
            label.sizeDelta = new Vector2(TextWidth, MinTextHeight);

            // Never shorter than MinTextHeight. For a 200-unit text the dialog becomes 20 + 200 +
            // 75 = 295 units tall.
            float textHeight = Mathf.Max(MinTextHeight, LayoutUtility.GetPreferredHeight(label));

            label.sizeDelta = new Vector2(TextWidth, textHeight);

            // The dialog's height is fitted to the text.
            ((RectTransform)_dialog.transform).sizeDelta =
                new Vector2(DialogWidth, TextTop + textHeight + ButtonArea);
        }

        private static void OnConfirm()
        {
            // Hidden before writing, so the result message is not covered by the dialog.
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
                case AttributeConfigWriter.Result.SyncFailed:
                    key = "$m2_sr_admin_sync_failed";
                    break;
                // Any result not listed, including NothingChanged, is reported as nothing changed.
                default:
                    key = "$m2_sr_admin_nothing_changed";
                    break;
            }

            Player player = Player.m_localPlayer;
            if (player != null) player.Message(MessageHud.MessageType.Center, Localization.instance.Localize(key));

            // Nothing was written, so the edit mode stays in effect and the list is rebuilt.
            if (result == AttributeConfigWriter.Result.NothingChanged)
            {
                SkillUiController.RefreshDialogSoft();
            }
        }

        /// <summary>Edits do not outlive the multiplayer session they were made against.</summary>
        private sealed class AvailabilityWatcher : MonoBehaviour
        {
            private bool _last;

            /// <summary>
            /// The baseline is taken on enable, so a flip that happened while the frame was
            /// inactive is not acted on later.
            /// </summary>
            private void OnEnable() => _last = AdminAssignmentSession.IsAvailable;

            private void Update()
            {
                // Checked every frame, so losing availability discards the edits and refreshes
                // the panel right away instead of waiting for the next UI refresh.
                bool available = AdminAssignmentSession.IsAvailable;
                // Acts only on transitions, so a steady state costs one property read per frame
                // and no refresh.
                if (available == _last)
                {
                    return;
                }

                _last = available;
                if (available == false)
                {
                    // Losing availability drops the edits. Regaining it only refreshes the panel
                    // so admin mode can reappear.
                    AdminAssignmentSession.Discard();
                }

                SkillUiController.RefreshDialogSoft();
            }
        }
    }
}
