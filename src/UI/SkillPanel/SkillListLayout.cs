using System.Collections.Generic;
using Jotunn.Managers;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.UI.SkillPanel.Admin;
using UnityEngine;

namespace SkillsReworked.UI.SkillPanel
{
    /// <summary>
    /// Regular layout: vanilla skills grouped under collapsible attribute rows, each with
    /// a preview level readout; attribute rows get a +/- control.
    /// Admin layout: the level skill on top, then each attribute followed by its skills,
    /// then a "No Attribute" header with the remaining skills. The leveling controls are
    /// only added outside admin mode.
    /// </summary>
    public static class SkillListLayout
    {
        private struct Row
        {
            public GameObject   Object;
            public SkillRowStyle Style;
            public SkillRowKind Kind;
            public AttributeId  Attribute;
            public Skills.SkillType SkillType;   // vanilla/mapped skill; default for non-skill rows
        }

        private static readonly List<Row> Rows = new List<Row>();
        private static SkillsDialog _dialog;
        private static readonly HashSet<AttributeId> Expanded = new HashSet<AttributeId>();
        private static GameObject _noAttributeHeader;

        public static bool IsAdminMode { get; private set; }

        public static bool IsCollapsed(AttributeId attribute) => !Expanded.Contains(attribute);

        public static void Build(SkillsDialog dialog, List<Skills.Skill> skillList)
        {
            // Suppressed auto-scroll marks a rebuild after settling or a list reload, where the
            // player's expanded groups must survive.
            if (!SkillUiController.SuppressAutoScroll)
            {
                // only a fresh open re-collapses; settle / list reloads keep the state
                Expanded.Clear();
            }
            _dialog = dialog;
            // Validate runs before IsAvailable is read, so the admin flag reflects the session's
            // current state for this whole build.
            AdminAssignmentSession.Validate();
            IsAdminMode = AdminAssignmentSession.IsAvailable;
            // Decorations, rows and controllers from the previous build are dropped before the
            // dialog's reused row objects are decorated again.
            AdminRowDecorations.DestroyAll();
            Rows.Clear();
            SkillRowController.DestroyAll();

            // Rows pair skillList and m_elements by index; the shorter of the two bounds the loop,
            // and null entries are skipped.
            for (int i = 0; i < skillList.Count && i < dialog.m_elements.Count; i++)
            {
                GameObject obj = dialog.m_elements[i];
                if (obj == null || skillList[i]?.m_info == null) continue;

                Skills.SkillType skillType = skillList[i].m_info.m_skill;
                Row row = new Row { Object = obj, SkillType = skillType, Style = SkillRowStyle.For(obj) };
                if (skillType == SkillsReworkedPlugin.LevelSkillType)
                {
                    row.Kind = SkillRowKind.Level;
                }
                else if (AttributeRegistry.TryGetAttribute(skillType, out AttributeId attr))
                {
                    // An attribute with no active mapping is hidden in the regular layout, but
                    // admin mode still shows it so skills can be dropped onto it.
                    row.Kind = AttributeMappingService.IsActive(attr) || IsAdminMode
                        ? SkillRowKind.Attribute : SkillRowKind.Hidden;
                    row.Attribute = attr;
                }
                else if (AttributeMappingService.TryGetAttributeFor(skillType, out AttributeId mapped))
                {
                    row.Kind = SkillRowKind.Skill;
                    row.Attribute = mapped;
                }
                else
                {
                    row.Kind = SkillRowKind.Vanilla;
                }

                // In admin mode, skill and vanilla rows get the draggable styling.
                row.Style.Apply(row.Kind, IsAdminMode && IsSkillRow(row));
                RectTransform rowRect = obj.transform as RectTransform;
                if (rowRect != null)
                {
                    if (IsAdminMode && row.Kind == SkillRowKind.Attribute)
                        AdminRowDecorations.DecorateAttribute(rowRect, row.Attribute);
                    else if (IsAdminMode && (row.Kind == SkillRowKind.Skill || row.Kind == SkillRowKind.Vanilla))
                        AdminRowDecorations.DecorateSkill(rowRect, skillType);
                    else if (row.Kind == SkillRowKind.Attribute)
                        SkillRowDecorator.AddButtons(rowRect, skillType, row.Attribute);
                }
                Rows.Add(row);
            }

            EnsureNoAttributeHeader(dialog);
            AdminRowDecorations.Refresh();
            Relayout();
            RefreshPreview();
        }

        private static void EnsureNoAttributeHeader(SkillsDialog dialog)
        {
            if (!IsAdminMode)
            {
                if (_noAttributeHeader != null) UnityEngine.Object.Destroy(_noAttributeHeader);
                _noAttributeHeader = null;
                return;
            }
            // Created once per admin session and reused across rebuilds; an empty list gives no
            // row to copy anchors and width from.
            if (_noAttributeHeader != null || dialog.m_elements.Count == 0) return;
            RectTransform sample = (RectTransform)dialog.m_elements[0].transform;
            _noAttributeHeader = new GameObject("SkillsReworked_NoAttributeHeader",
                typeof(RectTransform), typeof(UnityEngine.UI.Image));
            RectTransform rect = (RectTransform)_noAttributeHeader.transform;
            rect.SetParent(dialog.m_listRoot, false);
            rect.anchorMin = sample.anchorMin;
            rect.anchorMax = sample.anchorMax;
            rect.pivot = sample.pivot;
            // One row spacing tall, so it takes exactly one slot in the admin ordering.
            rect.sizeDelta = new Vector2(sample.sizeDelta.x, dialog.m_spacing);
            // Nearly transparent rather than fully clear, so the image still takes raycasts for
            // drop hovering while staying invisible.
            _noAttributeHeader.GetComponent<UnityEngine.UI.Image>().color = new Color(0f, 0f, 0f, 0.01f);
            var label = GUIManager.Instance.CreateText(
                Localization.instance.Localize("$m2_sr_admin_no_attribute"), rect,
                new Vector2(0f,0.5f), new Vector2(0f,0.5f), new Vector2(110f,0f),
                GUIManager.Instance.AveriaSerifBold, 16, GUIManager.Instance.ValheimOrange,
                true, Color.black, 200f, dialog.m_spacing, false);
            // The label must not take raycasts, or it would become the hovered object instead of
            // the header.
            label.GetComponent<UnityEngine.UI.Text>().raycastTarget = false;
            AdminRowDecorations.CreateDropGlow(rect);
        }

        /// <summary>
        /// Resolves a drop target: an attribute row yields its attribute, the "No Attribute"
        /// header yields none, everything else is "not a drop area".
        /// </summary>
        public static bool TryGetDropTarget(GameObject hovered, out AttributeId? target, out GameObject headerRow)
        {
            target = null;
            headerRow = null;
            if (!IsAdminMode) return false;
            // walk up so hovering a row's text/icon children still resolves to the row
            for (Transform t = hovered != null ? hovered.transform : null; t != null; t = t.parent)
            {
                if (_noAttributeHeader != null && t.gameObject == _noAttributeHeader)
                {
                    headerRow = _noAttributeHeader;
                    return true;
                }
                foreach (Row row in Rows)
                {
                    if (row.Object != t.gameObject) continue;
                    switch (row.Kind)
                    {
                        case SkillRowKind.Attribute:
                            target = row.Attribute;
                            headerRow = row.Object;
                            return true;
                        case SkillRowKind.Skill:
                        case SkillRowKind.Vanilla:
                            // Dropping onto a skill row files the skill into that row's group,
                            // including a pending move, so the highlighted header is that group's,
                            // or the "No Attribute" one if it has none.
                            target = AdminAssignmentSession.GetEffectiveAttribute(row.SkillType);
                            headerRow = target.HasValue ? HeaderOf(target.Value) : _noAttributeHeader;
                            return true;
                        default:
                            return false;   // level skill / guide rows
                    }
                }
            }
            return false;
        }

        private static GameObject HeaderOf(AttributeId attribute)
        {
            foreach (Row row in Rows)
                if (row.Kind == SkillRowKind.Attribute && row.Attribute == attribute) return row.Object;
            return null;
        }

        public static void Toggle(AttributeId attribute)
        {
            // Remove returns false when the attribute was collapsed, so this flips between
            // expanded and collapsed.
            if (!Expanded.Remove(attribute))
            {
                Expanded.Add(attribute);
            }
            Relayout();
            // sync the cog toggle (▶ rotated 90° clockwise = ▼ when expanded)
            foreach (SkillRowController ctrl in SkillRowController.ActiveControllers)
            {
                ctrl.RefreshCollapseArrow();
            }
        }

        /// <summary>Re-lays out without the auto-scroll to the selected skill — used after a
        /// levelup, where the list must stay where the player was working.</summary>
        public static void ShowPendingOrder() => Relayout();

        private static void Relayout()
        {
            if (_dialog == null) return;
            if (IsAdminMode)
            {
                RelayoutAdmin();
                return;
            }
            int visible = 0;
            foreach (Row row in Rows)
            {
                if (row.Object == null) continue;
                // Skill rows follow their attribute's expansion; every other kind shows unless
                // hidden.
                bool show = row.Kind == SkillRowKind.Skill
                    ? Expanded.Contains(row.Attribute)
                    : row.Kind != SkillRowKind.Hidden;
                row.Object.SetActive(show);
                if (!show) continue;
                // anchored positions, equally spaced — robust, and independent of the row
                // styling having also touched sizeDelta (AttributeRow widths differ)
                if (row.Object.transform is RectTransform rect)
                {
                    // Rows stack downward one spacing apart; with a spacing of 30 the third
                    // visible row lands at y = -60.
                    rect.anchoredPosition = new Vector2(0f, -visible * _dialog.m_spacing);
                }
                visible++;
            }
            // The list never shrinks below its base size, so a few visible rows do not collapse
            // the scroll area.
            _dialog.m_listRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                Mathf.Max(_dialog.m_baseListSize, visible * _dialog.m_spacing));
        }

        /// <summary>Admin order: level skill, then each attribute followed by its skills, then
        /// the "no attribute" header and the vanilla rows.</summary>
        private static void RelayoutAdmin()
        {
            int index = 0;
            // level skill on top
            foreach (Row row in Rows)
                if (row.Kind == SkillRowKind.Level) Place(row.Object, row.Style, SkillRowKind.Level, ref index);

            // Attributes come in registry order, each followed by its own skill rows, so a pending
            // move shows under its target straight away.
            foreach (AttributeId attribute in AttributeRegistry.All)
            {
                foreach (Row row in Rows)
                    if (row.Kind == SkillRowKind.Attribute && row.Attribute == attribute)
                        Place(row.Object, row.Style, SkillRowKind.Attribute, ref index);

                foreach (Row row in SkillRowsIn(attribute))
                    Place(row.Object, row.Style, SkillRowKind.Skill, ref index);
            }

            if (_noAttributeHeader != null)
            {
                RectTransform header = (RectTransform)_noAttributeHeader.transform;
                // The header takes a slot like a row, so the remaining skills sit below it.
                header.anchoredPosition = new Vector2(0f, -index++ * _dialog.m_spacing);
            }
            foreach (Row row in SkillRowsIn(null))
                Place(row.Object, row.Style, SkillRowKind.Vanilla, ref index);

            _dialog.m_listRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                Mathf.Max(_dialog.m_baseListSize, index * _dialog.m_spacing));
        }

        /// <summary>skill rows filed under a group: first the unmoved skills currently in
        /// the group, then the skills pending a move into it</summary>
        private static IEnumerable<Row> SkillRowsIn(AttributeId? group)
        {
            foreach (Row row in Rows)
            {
                // Moved skills are left out here and listed after the unmoved ones from the
                // pending moves, so a skill never shows under both its old and new group.
                if (IsSkillRow(row) && !AdminAssignmentSession.IsAttributeChanged(row.SkillType)
                    && AdminAssignmentSession.GetCurrentAttribute(row.SkillType) == group)
                    yield return row;
            }
            foreach (KeyValuePair<Skills.SkillType, AttributeId?> move in AdminAssignmentSession.PendingAttributes)
            {
                if (move.Value != group) continue;
                foreach (Row row in Rows)
                    if (IsSkillRow(row) && row.SkillType == move.Key) yield return row;
            }
        }

        private static bool IsSkillRow(Row row) => row.Kind == SkillRowKind.Skill || row.Kind == SkillRowKind.Vanilla;

        /// <summary>
        /// Shows the current level plus the pending allocation of each attribute/skill row.
        /// </summary>
        public static void RefreshPreview()
        {
            // Admin mode shows no level previews.
            if (IsAdminMode) return;
            Player player = SkillUiController.CurrentPlayer ?? Player.m_localPlayer;
            Skills skills = player != null ? player.GetSkills() : null;
            if (skills == null) return;

            foreach (Row row in Rows)
            {
                if (row.Object == null || row.Style == null ||
                    (row.Kind != SkillRowKind.Attribute && row.Kind != SkillRowKind.Skill))
                    continue;

                // The allocation is read through the attribute's own skill type, so a skill row
                // previews the points planned on its parent attribute.
                int allocated = SkillUiController.GetAllocated(AttributeRegistry.GetSkillType(row.Attribute));
                int baseLevel = skills.m_skillData.TryGetValue(row.SkillType, out Skills.Skill s)
                    ? Mathf.FloorToInt(s.m_level) : 0;
                // The preview caps at 100; a level 95 skill with 8 points planned shows 100.
                int preview = Mathf.Min(baseLevel + allocated, AttributeRegistry.MaxLevel);
                row.Style.ShowLevel(baseLevel, preview, skills.GetSkillLevel(row.SkillType));
            }
        }

        private static void Place(GameObject obj, SkillRowStyle style, SkillRowKind kind, ref int index)
        {
            if (obj == null) return;
            obj.SetActive(true);
            // The admin layout reapplies styling with the kind it is placed under, not the kind it
            // was built with.
            style?.Apply(kind, kind == SkillRowKind.Skill || kind == SkillRowKind.Vanilla);
            RectTransform rect = (RectTransform)obj.transform;
            rect.anchoredPosition = new Vector2(0f, -index++ * _dialog.m_spacing);
        }
    }
}
