using Jotunn.Managers;
using SkillsReworked.Bootstrap;
using SkillsReworked.Persistence;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.Systems.Common;
using SkillsReworked.Systems.Prestige;
using SkillsReworked.Systems.Rebirth;
using SkillsReworked.UI.Dialogs;
using SkillsReworked.UI.LevelHud;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SkillsReworked.UI.SkillPanel
{
	/// <summary>
	/// Static state for the skill panel: points not yet applied are kept per skill until Apply
	/// confirms them, and the action buttons and confirmation dialogs are driven from here.
	/// </summary>
	public static class SkillUiController
	{
		// ===== State =====
		public static Player CurrentPlayer;

		/// <summary>
		/// Points the player owns before any pending allocation; unspent points are this minus the
		/// pending total, never below zero.
		/// </summary>
		public static int BaseAvailablePoints = 0;

		public static Text PointsText;
		public static Text PrestigeText;
		public static RectTransform RootPanel;
		public static readonly Color PlannedColor = new Color(0.561f, 0.773f, 0.941f, 1f);

		public static SkillsDialog CurrentDialog;

		public static bool IsDialogOpen => DialogInputBlock.IsBlocking;

		/// <summary>
		/// Holds only positive counts; a skill whose count reaches zero is removed, so an empty
		/// dictionary means nothing is pending.
		/// </summary>
		private static readonly Dictionary<Skills.SkillType, int> _pendingAllocations = new Dictionary<Skills.SkillType, int>();

		private static GameObject _rebirthDialogRoot;
		private static GameObject _applyDialogRoot;
		private static GameObject _prestigeDialogRoot;
		private static Text _applyDialogLabel;
		private static Text _prestigeDialogLabel;

		// UI root objects
		public static GameObject PrestigeIconRoot;
		public static GameObject PointsBadgeRoot;

		// Buttons
		public static Button PrestigeButton;
		public static Button ApplyButton;
		public static Button RebirthButton;

		/// Normalized scroll position before the last data refresh (1 = top, vanilla
		/// behavior), restored after Setup() repopulates the list.
		public static float LastScrollPos = 1f;

		/// When set, Setup()-driven refreshes keep the current scroll position.
		public static bool SuppressAutoScroll = false;

		// ===== Init / Refresh =====
		public static void Initialize(Player player, Text pointsText)
		{
			CurrentPlayer = player;
			PointsText = pointsText;

			// Read before the check below, so pending points that no longer fit the new balance
			// get wiped.
			BaseAvailablePoints = player == null ? 0 : AttributePointService.GetAvailablePoints(player);

			// Wipe any pending allocations from a previous session, but keep
			// them across a soft refresh.
			if (!SuppressAutoScroll || GetTotalAllocated() > BaseAvailablePoints)
				ResetAllocated();

			// A soft refresh leaves an open confirmation dialog showing; a full open closes all
			// three.
			if (!SuppressAutoScroll)
			{
				HideDialog(_applyDialogRoot);
				HideDialog(_rebirthDialogRoot);
				HideDialog(_prestigeDialogRoot);
			}

			RefreshPointsBadge();
			RefreshPrestigeLabel();
			RefreshActionButtons();
		}

		// ===== Pending allocation bookkeeping =====
		public static int GetAllocated(Skills.SkillType type)
		{
			return _pendingAllocations.TryGetValue(type, out int v) ? v : 0;
		}

		public static void ChangeAllocated(Skills.SkillType type, int delta)
		{
			// Clamped at zero, so a large negative delta just clears the skill's pending points.
			int next = Mathf.Max(0, GetAllocated(type) + delta);
			if (next == 0)
				_pendingAllocations.Remove(type);
			else
				_pendingAllocations[type] = next;

			RefreshRebirthResetButton();
			SkillListLayout.RefreshPreview();
		}

		/// <summary>Set the pending allocation for a skill to an exact value.</summary>
		public static void SetAllocated(Skills.SkillType type, int value)
		{
			int next = Mathf.Max(0, value);
			if (next == 0)
				_pendingAllocations.Remove(type);
			else
				_pendingAllocations[type] = next;

			RefreshRebirthResetButton();
			SkillListLayout.RefreshPreview();
		}

		public static int GetMaxAllocatable(Skills.SkillType type)
		{
			if (CurrentPlayer == null)
				return 0;

			Skills skills = CurrentPlayer.GetSkills();
			if (skills == null)
				return 0;

			Skills.Skill skill = skills.GetSkill(type);
			if (skill == null)
				return 0;

			float maxLevel = AttributeRegistry.MaxLevel;
			// Caps allocation at the level-100 limit. Example: level 37.6 gives floor(62.4) = 62.
			int levelCap = Mathf.Max(0, Mathf.FloorToInt(maxLevel - skill.m_level));
			// This skill's own pending points are added back because GetCurrentUnspent has already
			// subtracted them. Example: 10 base, 4 here, 3 elsewhere gives 3 + 4 = 7.
			int unspent = GetCurrentUnspent() + GetAllocated(type);
			return Mathf.Min(levelCap, unspent);
		}

		public static void ResetAllocated()
		{
			_pendingAllocations.Clear();

			// Counters are refreshed here because Clear removes entries without going through
			// ChangeAllocated.
			foreach (SkillRowController rc in SkillRowController.ActiveControllers)
				rc.RefreshCounter();

			RefreshRebirthResetButton();
			SkillListLayout.RefreshPreview();
		}

		public static int GetTotalAllocated()
		{
			int sum = 0;
			foreach (int v in _pendingAllocations.Values)
				sum += v;
			return sum;
		}

		public static int GetCurrentUnspent()
		{
			int unspent = BaseAvailablePoints - GetTotalAllocated();
			return Mathf.Max(0, unspent);
		}

		public static void RefreshPointsBadge()
		{
			if (PointsText == null)
				return;

			PointsText.text = GetCurrentUnspent().ToString();

			// Blinks only while points are pending, so the badge shows an unconfirmed change.
			BlinkingTextEffect.SetActive(
				PointsText, GetTotalAllocated() > 0,
				BlinkingTextEffect.Darken(PlannedColor, 0.55f), PlannedColor, Color.white, 5f);
		}

		public static void RefreshPrestigeLabel()
		{
			if (PrestigeText == null || CurrentPlayer == null)
				return;

			// While prestige is disabled the label reads 0 whatever rank is stored.
			int rank = ModConfig.PrestigeEnabled
				? PlayerProgressionStore.GetPrestigeRank(CurrentPlayer)
				: 0;
			PrestigeText.text = rank.ToString();
		}

		/// <summary>
		/// The right action button doubles as: rebirth (when nothing is pending)
		/// or reset-pending-points (when at least one point is allocated).
		/// </summary>
		public static void OnRebirthOrResetClicked()
		{
			if (GetTotalAllocated() > 0)
				OnResetClicked();
			else
				OnRebirthRequested();
		}

		public static void RefreshRebirthResetButton()
		{
			if (RebirthButton == null)
				return;

			Text label = RebirthButton.GetComponentInChildren<Text>(true);
			if (label == null)
				return;

			// Must match the branch in OnRebirthOrResetClicked, so the label always names the
			// action a click performs.
			string key = GetTotalAllocated() > 0 ? "$m2_sr_btn_reset" : "$m2_sr_btn_rebirth";
			label.text = Localization.instance.Localize(key);
		}

		/// <summary>
		/// Point badge, apply and rebirth buttons share one visibility rule, so they appear or hide
		/// together.
		/// </summary>
		public static void RefreshActionButtons()
		{
			// Prestige button: visible only when eligible (and the feature is on).
			bool prestigeEligible = ModConfig.PrestigeEnabled
				&& CurrentPlayer != null
				&& PrestigeFlow.CanStart(CurrentPlayer, out _);

			if (PrestigeButton != null)
				PrestigeButton.gameObject.SetActive(prestigeEligible);

			// Attribute buttons are pointless when attribute mapping is off.
			bool attributesActive = AttributeMappingService.AnyActive;
			if (PointsBadgeRoot != null)
				PointsBadgeRoot.SetActive(attributesActive);
			if (ApplyButton != null)
				ApplyButton.gameObject.SetActive(attributesActive);
			if (RebirthButton != null)
				RebirthButton.gameObject.SetActive(attributesActive);
		}

		public static void RefreshLocalizedButtons()
		{
			RefreshPointsBadge();
			RefreshRebirthResetButton();
			RefreshActionButtons();

			if (ApplyButton != null)
			{
				Text t = ApplyButton.GetComponentInChildren<Text>(true);
				if (t != null)
					t.text = Localization.instance.Localize("$m2_sr_btn_apply");
			}

			if (PrestigeButton != null)
			{
				Text t = PrestigeButton.GetComponentInChildren<Text>(true);
				if (t != null)
					t.text = Localization.instance.Localize("$m2_sr_btn_prestige");
			}

			// Run after labels are relocalized, since widths are measured from the label text.
			AdjustButtonWidths(
				ApplyButton?.gameObject,
				RebirthButton?.gameObject,
				PrestigeButton?.gameObject);
		}

		/// <summary>
		/// Equalize a group of action buttons so they visually match:
		/// - everyone is at least 80px wide
		/// - everyone grows to fit the widest translation
		/// Call this whenever a translation might have changed so the row stays aligned.
		/// </summary>
		internal static void AdjustButtonWidths(params GameObject[] buttons)
		{
			if (buttons == null || buttons.Length == 0)
				return;

			// Padding around the widest localized label.
			const float padding = 20f;
			const float minWidth = 80f;

			float widest = 0f;

			// Text.preferredWidth on a graphic that hasn't been laid out yet
			// may be unreliable. Force a canvas layout pass so the
			// measurements are reliable.
			Canvas.ForceUpdateCanvases();

			foreach (GameObject btn in buttons)
			{
				if (btn == null)
					continue;

				Text label = btn.GetComponentInChildren<Text>(true);
				if (label == null)
					continue;

				float w = label.preferredWidth + padding;
				if (w > widest)
					widest = w;
			}

			// Every button gets the same width: the widest label plus 20, but at least 80.
			// Example: labels of 45 and 70 give 90 for each.
			widest = Mathf.Max(widest, minWidth);

			foreach (GameObject btn in buttons)
			{
				if (btn == null)
					continue;

				var rect = btn.transform as RectTransform;
				if (rect == null)
					continue;

				rect.SetSizeWithCurrentAnchors(
					RectTransform.Axis.Horizontal,
					widest);
			}
		}

		// ===== Button handlers =====
		public static void OnApplyRequested()
		{
			if (CurrentPlayer == null)
				return;

			int allocated = GetTotalAllocated();
			if (allocated <= 0)
			{
				string msg = Localization.instance.Localize("$m2_sr_no_points_allocated");
				CurrentPlayer.Message(MessageHud.MessageType.Center, msg);
				return;
			}

			EnsureApplyDialog();
			if (_applyDialogLabel != null)
			{
				string template = Localization.instance.Localize("$m2_sr_apply_dialog_text");
				// Two placeholders: allocated points, of available points.
				_applyDialogLabel.text = string.Format(template, allocated, BaseAvailablePoints);
			}
			ShowDialog(_applyDialogRoot);
		}

		public static void OnResetClicked()
		{
			ResetAllocated();
			RefreshPointsBadge();
			RefreshDialogSoft();
		}

		/// <summary>Called by the rebirth button → show confirmation dialog.</summary>
		public static void OnRebirthRequested()
		{
			if (CurrentPlayer == null)
				return;

			// Validation is left to the flow on confirm; here we just show the
			// confirmation. If validation fails, the flow's failure
			// notification will be displayed instead.

			EnsureRebirthDialog();
			ShowDialog(_rebirthDialogRoot);
		}

		/// <summary>Called by the prestige button → confirmation dialog.</summary>
		public static void OnPrestigeRequested()
		{
			if (CurrentPlayer == null)
				return;

			// Re-validate before showing the dialog so a stale button can't
			// trigger a confusing popup. Localization happens at dialog-render
			// time so it always picks up the active language.
			if (!PrestigeFlow.CanStart(CurrentPlayer, out string failureMessage))
			{
				if (!string.IsNullOrEmpty(failureMessage))
					CurrentPlayer.Message(MessageHud.MessageType.Center, failureMessage);

				return;
			}

			EnsurePrestigeDialog();

			if (_prestigeDialogLabel != null)
			{
				int nextRank = PlayerProgressionStore.GetPrestigeRank(CurrentPlayer) + 1;
				// 3 placeholders: target prestige rank, points awarded, interval.
				string template = Localization.instance.Localize("$m2_sr_prestige_confirm_text");
				// Drops everything after the first newline, so the points line must stay on the
				// second line of the localized string.
				if (!AttributePointService.PrestigeAddsPoints)
				{
					// Drop the second line when the milestone points wouldn't be awarded.
					int newline = template.IndexOf('\n');
					if (newline >= 0)
						template = template.Substring(0, newline);
				}

				// Milestone points and interval are passed even when their line is dropped; unused
				// format arguments are ignored.
				_prestigeDialogLabel.text = string.Format(
					template,
					nextRank,
					ModConfig.PrestigeMilestonePoints,
					ModConfig.MilestoneInterval);
			}

			ShowDialog(_prestigeDialogRoot);
		}

		/// <summary>
		/// Re-populate the dialog without closing it. Used after applying points
		/// or confirming a reset, while keeping the skill list scroll position.
		/// </summary>
		public static void RefreshDialogSoft()
		{
			if (CurrentDialog == null || CurrentPlayer == null)
				return;

			if (!CurrentDialog.gameObject.activeInHierarchy)
				return;

			// Stash the scroll position so Setup()'s repopulate doesn't jump
			// the list back to the top.
			var sr = CurrentDialog.skillListScrollRect;
			if (sr != null)
				LastScrollPos = sr.verticalNormalizedPosition;
			// Setup reads this flag through Initialize; it must be reset right after, or later
			// full opens would keep stale pending points and dialogs.
			SuppressAutoScroll = true;
			CurrentDialog.Setup(CurrentPlayer);
			SuppressAutoScroll = false;
			if (sr != null)
				sr.verticalNormalizedPosition = LastScrollPos;

			// Refresh the points badge and prestige label explicitly.
			RefreshPointsBadge();
			RefreshPrestigeLabel();
		}

		// ===== Apply attributes =====
		private static void ApplyAllocatedPoints()
		{
			if (CurrentPlayer == null)
				return;

			List<AttributeAllocationFlow.AttributePointAllocation> allocations = GetPendingAllocations();

			// Only refresh when the flow actually changed something.
			if (!AttributeAllocationFlow.Apply(CurrentPlayer, allocations).Changed)
				return;

			RefreshAfterProgressionChange(CurrentPlayer);
		}

		private static List<AttributeAllocationFlow.AttributePointAllocation> GetPendingAllocations()
		{
			var result = new List<AttributeAllocationFlow.AttributePointAllocation>();
			foreach (KeyValuePair<Skills.SkillType, int> kv in _pendingAllocations)
			{
				// Skills with no mapped attribute are skipped, so their pending points never reach
				// the flow.
				if (kv.Value > 0 && AttributeRegistry.TryGetAttribute(kv.Key, out AttributeId attribute))
					result.Add(new AttributeAllocationFlow.AttributePointAllocation { Attribute = attribute, Points = kv.Value });
			}

			return result;
		}

		/// <summary>
		/// Called after any state-mutating flow (allocation, rebirth, prestige, load).
		/// Refreshes the dialog data, the HUD, and the points badge in sync.
		/// </summary>
		public static void RefreshAfterProgressionChange(Player player)
		{
			if (player == null)
				return;

			CurrentPlayer = player;
			BaseAvailablePoints = AttributePointService.GetAvailablePoints(player);

			// Pending points are cleared before the soft refresh, since the balance they were
			// counted against has changed.
			ResetAllocated();
			RefreshPointsBadge();
			RefreshPrestigeLabel();
			RefreshDialogSoft();

			// Only the local player's HUD needs updating.
			if (player == Player.m_localPlayer)
				LevelXpHudController.RefreshForLocalPlayer();
		}

		// ===== Confirmation helpers =====

		/// <summary>
		/// Surface a flow's outcome to the player: show its notifications
		/// as messages. Does nothing when there are no notifications.
		/// </summary>
		private static void DispatchFlowResult(FlowExecutionResult result)
		{
			if (CurrentPlayer == null || result == null)
				return;

			foreach (FlowNotification notification in result.Notifications)
				CurrentPlayer.Message(notification.MessageType, notification.Message);
		}

		// ===== Dialog helpers =====
		private static RectTransform GetDialogParent()
		{
			// Dialogs are created once and reparented never; if RootPanel is set later, existing
			// dialogs stay under their first parent.
			return RootPanel ?? GUIManager.CustomGUIFront.transform as RectTransform;
		}

		private static void ShowDialog(GameObject dialogRoot)
		{
			if (dialogRoot != null)
				dialogRoot.SetActive(true);
		}

		private static void HideDialog(GameObject dialogRoot)
		{
			if (dialogRoot != null)
				dialogRoot.SetActive(false);
		}

		private static void EnsureApplyDialog()
		{
			// Built lazily once; later calls reuse the same objects and only update the label
			// text.
			if (_applyDialogRoot != null)
				return;

			ConfirmationDialogFactory.DialogReferences references = ConfirmationDialogFactory.Create(
				name: "SkillsReworked_ApplyDialog",
				parent: GetDialogParent(),
				size: new Vector2(400f, 150f),
				message: Localization.instance.Localize("$m2_sr_apply_dialog_title"),
				labelWidth: 320f,
				labelHeight: 80f,
				onYes: OnApplyConfirm,
				onNo: OnApplyCancel);

			_applyDialogRoot = references.Root;
			_applyDialogLabel = references.Label;
		}

		private static void EnsureRebirthDialog()
		{
			if (_rebirthDialogRoot != null)
				return;

			ConfirmationDialogFactory.DialogReferences references = ConfirmationDialogFactory.Create(
				name: "SkillsReworked_RebirthDialog",
				parent: GetDialogParent(),
				size: new Vector2(400f, 150f),
				message: Localization.instance.Localize("$m2_sr_rebirth_confirm_text"),
				labelWidth: 280f,
				labelHeight: 80f,
				onYes: OnRebirthConfirm,
				onNo: OnRebirthCancel);

			_rebirthDialogRoot = references.Root;
		}

		private static void EnsurePrestigeDialog()
		{
			if (_prestigeDialogRoot != null)
				return;

			ConfirmationDialogFactory.DialogReferences references = ConfirmationDialogFactory.Create(
				name: "SkillsReworked_PrestigeDialog",
				parent: GetDialogParent(),
				size: new Vector2(420f, 170f),
				message: Localization.instance.Localize("$m2_sr_prestige_confirm_text"),
				labelWidth: 320f,
				labelHeight: 90f,
				onYes: OnPrestigeConfirm,
				onNo: OnPrestigeCancel);

			_prestigeDialogRoot = references.Root;
			_prestigeDialogLabel = references.Label;
		}

		// ===== Callbacks for Yes/No =====
		private static void OnApplyConfirm()
		{
			ApplyAllocatedPoints();
			HideDialog(_applyDialogRoot);
		}

		private static void OnApplyCancel()
		{
			HideDialog(_applyDialogRoot);
		}

		private static void OnRebirthConfirm()
		{
			// The dialog is hidden before results are dispatched, whether or not the flow
			// succeeded.
			FlowExecutionResult result = RebirthFlow.Execute(CurrentPlayer);
			HideDialog(_rebirthDialogRoot);

			DispatchFlowResult(result);

			if (result.Success)
			{
				RefreshAfterProgressionChange(CurrentPlayer);
			}
		}

		private static void OnRebirthCancel()
		{
			HideDialog(_rebirthDialogRoot);
		}

		private static void OnPrestigeConfirm()
		{
			FlowExecutionResult result = PrestigeFlow.Execute(CurrentPlayer);
			HideDialog(_prestigeDialogRoot);

			DispatchFlowResult(result);

			if (result.Success)
			{
				// State is refreshed before the celebration, so the new rank shows straight away.
				RefreshAfterProgressionChange(CurrentPlayer);
				CurrentPlayer.StartEmote("roar");

				// Celebration effects at the player.
				Vector3 vfxPosition = CurrentPlayer.GetCenterPoint();
				Vector3 sfxPosition = CurrentPlayer.transform.position;
				// Missing prefabs are skipped individually, so either effect can play without the
				// other.
				GameObject vfxPrefab = ZNetScene.instance.GetPrefab("vfx_MeadHasty");
				GameObject sfxPrefab = ZNetScene.instance.GetPrefab("sfx_gdking_scream");
				if (vfxPrefab != null)
					ZNetScene.instance.SpawnObject(vfxPosition, Quaternion.identity, vfxPrefab);
				if (sfxPrefab != null)
					ZNetScene.instance.SpawnObject(sfxPosition, Quaternion.identity, sfxPrefab);
			}
		}

		private static void OnPrestigeCancel()
		{
			HideDialog(_prestigeDialogRoot);
		}

	}
}
