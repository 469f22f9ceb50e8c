/*
 * Turns the dialog's existing element rows into a grouped list. Build pairs each element with the
 * skill at the same index and classifies it as a level row, attribute header, hidden row,
 * attributed skill or unattributed skill, then styles, decorates and positions it. All state is
 * static and shared between calls: the row list, the set of expanded attributes, the current
 * dialog and an optional no-attribute header. Toggle, TryGetDropTarget and RefreshPreview all read
 * the rows that the last Build recorded. Normal mode hides the skills of collapsed attributes;
 * admin mode lays out every row by its effective attribute group.
 */
using System.Collections.Generic;
using M2Core.UI;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Attributes;
using SkillsReworked.UI.Gamepad;
using SkillsReworked.UI.SkillPanel.Admin;
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.UI.SkillPanel
{
    /// <summary>Row composition for the skill dialog. Normal mode groups owned skills under
    ///          expandable attribute headers. Admin mode exposes the same hierarchy as a complete assignment
    ///          console, including skills that are not yet owned.</summary>
    public static class SkillListLayout
    {
        /// <summary>
        /// One classified dialog row. Attribute only means something for attribute headers and
        /// attributed skills.
        /// </summary>
        private struct Row
        {
            public GameObject Object;
            public SkillRowStyle Style;
            public SkillRowKind Kind;
            public AttributeId Attribute;
            public Skills.SkillType SkillType;
        }

        private static readonly List<Row> Rows = new List<Row>();
        /// <summary>
        /// Holds the attributes whose skill rows are shown. An attribute that is absent is
        /// collapsed, so after a clear every attribute starts collapsed.
        /// </summary>
        private static readonly HashSet<AttributeId> Expanded = new HashSet<AttributeId>();
        private static SkillsDialog _dialog;
        private static GameObject _noAttributeHeader;
        public static bool IsAdminMode { get; private set; }

        /// <summary>True when an attribute's skill submenu is currently collapsed.</summary>
        public static bool IsCollapsed(AttributeId attribute)
        {
            return !Expanded.Contains(attribute);
        }

        /// <summary>Activate attributes/level/toggleable skills and group them under attribute headers.</summary>
        public static void Build(SkillsDialog dialog, List<Skills.Skill> skillList)
        {
            // Do not expand/collapse rows during a load/unload close-open pass – preserve the user's
            // current layout. A genuine re-open (suppress flag false) re-collapses everything.
            if (!SkillUiController.SuppressAutoScroll)
            {
                Expanded.Clear();
            }

            _dialog = dialog;
            AdminAssignmentSession.Validate();
            IsAdminMode = AdminAssignmentSession.IsAvailable;
            AdminRowDecorations.DestroyAll();
            Rows.Clear();
            SkillRowController.DestroyAll();

            // Elements and skills are matched by index. Extra entries on either side are ignored,
            // and null entries are skipped rather than recorded.
            int originalCount = Mathf.Min(skillList.Count, dialog.m_elements.Count);

            for (int i = 0; i < originalCount; i++)
            {
                var element = dialog.m_elements[i];
                if (element == null || skillList[i]?.m_info == null) continue;

                var type = skillList[i].m_info.m_skill;
                var row = new Row { Object = element, SkillType = type, Style = SkillRowStyle.For(element) };

                // The order of the checks matters: the level skill comes first, then attribute
                // skills, then skills mapped to an attribute, and anything left is unattributed.
                // An inactive attribute is hidden in normal mode but stays a header in admin mode,
                // so skills can still be assigned to it.
                if (type == SkillsReworkedPlugin.LevelSkillType)
                    row.Kind = SkillRowKind.Level;
                else if (AttributeRegistry.TryGetAttribute(type, out var attribute))
                {
                    row.Kind = AttributeMappingService.IsActive(attribute) || IsAdminMode
                        ? SkillRowKind.Attribute
                        : SkillRowKind.Hidden;
                    row.Attribute = attribute;
                }
                else if (AttributeMappingService.TryGetAttributeFor(type, out var parentAttribute))
                {
                    row.Kind = SkillRowKind.Skill;
                    row.Attribute = parentAttribute;
                }
                else row.Kind = SkillRowKind.Vanilla;

                row.Style.Apply(row.Kind, IsAdminMode && IsSkillRow(row));
                var rowRect = element.transform as RectTransform;
                if (rowRect != null)
                {
                    // Admin rows get drag-and-drop decorations. In normal mode only attribute
                    // headers get the collapse and allocation controls, so skill rows have no plus
                    // or minus of their own.
                    if (IsAdminMode && row.Kind == SkillRowKind.Attribute) AdminRowDecorations.DecorateAttribute(rowRect, row.Attribute);
                    else if (IsAdminMode && (row.Kind == SkillRowKind.Skill || row.Kind == SkillRowKind.Vanilla)) AdminRowDecorations.DecorateSkill(rowRect, type);
                    else if (row.Kind == SkillRowKind.Attribute) SkillRowDecorator.AddButtons(rowRect, type, row.Attribute);
                }
                Rows.Add(row);
            }
            // The no-attribute header must exist before Relayout, which positions it alongside the
            // rows just collected.
            EnsureNoAttributeHeader(dialog);
            AdminRowDecorations.Refresh();
            Relayout();
            RefreshPreview();
        }

        private static void EnsureNoAttributeHeader(SkillsDialog dialog)
        {
            // Leaving admin mode removes the header, so it can no longer be found as a drop
            // target. In admin mode it is created once and reused across builds.
            if (!IsAdminMode)
            {
                if (_noAttributeHeader != null) Object.Destroy(_noAttributeHeader);
                _noAttributeHeader = null;
                return;
            }
            if (_noAttributeHeader != null || dialog.m_elements.Count == 0) return;
            // Copy the first row's anchors and pivot so the header lines up with the skill rows.
            var source = (RectTransform)dialog.m_elements[0].transform;
            _noAttributeHeader = new GameObject("SkillsReworked_NoAttributeHeader", typeof(RectTransform), typeof(Image));
            var rect = (RectTransform)_noAttributeHeader.transform;
            rect.SetParent(dialog.m_listRoot, false);
            rect.anchorMin = source.anchorMin;
            rect.anchorMax = source.anchorMax;
            rect.pivot = source.pivot;
            // The header is one row tall, matching the spacing used to stack the rows.
            rect.sizeDelta = new Vector2(source.sizeDelta.x, dialog.m_spacing);
            // The image is nearly transparent, but an Image still receives raycasts at this alpha.
            // The pointer can therefore hover the header for a drop while it looks empty.
            _noAttributeHeader.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.01f);
            var label = UiText.Create(rect, Localization.instance.Localize("$m2_sr_admin_no_attribute"), UiPlacement.At(new Vector2(0f, 0.5f), new Vector2(200f, dialog.m_spacing), new Vector2(110f, 0)), UiTextStyle.Body.WithAlignment(TextAnchor.UpperLeft), false);
            label.raycastTarget = false;
            AdminRowDecorations.CreateDropGlow(rect);
        }

        /// <summary>
        /// Walks up from the hovered object to the first row it belongs to. The no-attribute header
        /// gives a null target; an attribute header gives that attribute. A skill row gives its
        /// effective attribute and that group's header, so dropping onto any member of a group
        /// counts as dropping onto its header. Level and hidden rows end the search with false.
        /// </summary>
        public static bool TryGetDropTarget(GameObject hovered, out AttributeId? target, out GameObject headerRow)
        {
            target = null;
            headerRow = null;
            if (!IsAdminMode) return false;
            for (var current = hovered != null ? hovered.transform : null; current != null; current = current.parent)
            {
                if (_noAttributeHeader != null && current.gameObject == _noAttributeHeader)
                {
                    headerRow = _noAttributeHeader;
                    return true;
                }
                foreach (var row in Rows)
                {
                    if (row.Object != current.gameObject) continue;
                    switch (row.Kind)
                    {
                        case SkillRowKind.Attribute:
                            target = row.Attribute;
                            headerRow = row.Object;
                            return true;
                        case SkillRowKind.Skill:
                        case SkillRowKind.Vanilla:
                            target = AdminAssignmentSession.GetEffectiveAttribute(row.SkillType);
                            // A skill with no effective attribute belongs to the no-attribute
                            // group, so that header is returned instead.
                            headerRow = target.HasValue ? HeaderOf(target.Value) : _noAttributeHeader;
                            return true;
                        default: return false;
                    }
                }
            }
            return false;
        }

        private static GameObject HeaderOf(AttributeId attribute)
        {
            foreach (var row in Rows) if (row.Kind == SkillRowKind.Attribute && row.Attribute == attribute) return row.Object;
            return null;
        }

        /// <summary>Expand or collapse one attribute's submenu and relayout. Each attribute toggles
        ///          independently, so a subskill of one attribute may be open while another attribute's is
        ///          closed.</summary>
        public static void Toggle(AttributeId attribute)
        {
            // Remove returns false when the attribute was not expanded, so one call flips the
            // state either way.
            if (!Expanded.Remove(attribute))
            {
                Expanded.Add(attribute);
            }

            Relayout();
            // Every arrow is refreshed. Each controller reads its own attribute's state, so the
            // unchanged arrows stay as they were.
            foreach (var controller in SkillRowController.ActiveControllers)
            {
                controller.RefreshCollapseArrow();
            }
        }

        /// <summary>Relayout the rows so pending allocations show in their current order.</summary>
        public static void ShowPendingOrder()
        {
            Relayout();
        }

        private static void Relayout()
        {
            if (_dialog == null) return;

            if (IsAdminMode)
            {
                RelayoutAdmin();
                return;
            }

            // Visible rows are packed from the top in list order, so hiding a row closes its gap.
            // For example, with a spacing of 30 the third visible row lands at y = -60.
            int visibleRowCount = 0;
            foreach (var row in Rows)
            {
                if (row.Object == null) continue;
                // Attributed skills follow their attribute's expanded state. Level, attribute and
                // unattributed rows are always shown, and hidden rows never are.
                bool visible = row.Kind == SkillRowKind.Skill
                    ? Expanded.Contains(row.Attribute)
                    : row.Kind != SkillRowKind.Hidden;
                row.Object.SetActive(visible);
                if (!visible) continue;
                var rect = row.Object.transform as RectTransform;
                if (rect != null)
                {
                    rect.anchoredPosition = new Vector2(0f, -visibleRowCount * _dialog.m_spacing);
                }
                visibleRowCount++;
            }

            // The list root never shrinks below its base size, so a short list keeps at least that
            // height.
            _dialog.m_listRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(_dialog.m_baseListSize, visibleRowCount * _dialog.m_spacing));
        }

        /// <summary>Stable grouped assignment list. Skills keep one place; attribute reassignments only
        ///          change their group. Level and catalog attributes remain fixed above/below.</summary>
        private static void RelayoutAdmin()
        {
            // The display order is: level rows; then, for each registered attribute, its header
            // followed by its skills; then the no-attribute header and the unassigned skills. Rows
            // that are never passed to Activate keep whatever active state they had.
            int index = 0;
            foreach (var row in Rows)
            {
                if (row.Kind == SkillRowKind.Level) Activate(row.Object, row.Style, SkillRowKind.Level, ref index);
            }
            foreach (var attribute in AttributeRegistry.All)
            {
                foreach (var row in Rows)
                {
                    if (row.Kind == SkillRowKind.Attribute && row.Attribute == attribute) Activate(row.Object, row.Style, SkillRowKind.Attribute, ref index);
                }
                foreach (var row in SkillRowsIn(attribute))
                {
                    Activate(row.Object, row.Style, SkillRowKind.Skill, ref index);
                }
            }
            if (_noAttributeHeader != null)
            {
                ((RectTransform)_noAttributeHeader.transform).anchoredPosition = new Vector2(0f, -index++ * _dialog.m_spacing);
            }
            foreach (var row in SkillRowsIn(null))
            {
                Activate(row.Object, row.Style, SkillRowKind.Vanilla, ref index);
            }
            _dialog.m_listRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(_dialog.m_baseListSize, index * _dialog.m_spacing));
        }

        /// <summary>
        /// First yields skills whose attribute is unchanged in the session and equals group, then
        /// skills with pending moves into group, so a newly reassigned skill appears at the end of
        /// its new group. A null group selects the skills that have no attribute.
        /// </summary>
        private static IEnumerable<Row> SkillRowsIn(AttributeId? group)
        {
            foreach (var row in Rows)
            {
                if (IsSkillRow(row) && !AdminAssignmentSession.IsAttributeChanged(row.SkillType) && AdminAssignmentSession.GetCurrentAttribute(row.SkillType) == group) yield return row;
            }
            foreach (var move in AdminAssignmentSession.PendingAttributes)
            {
                if (move.Value != group) continue;
                foreach (var row in Rows)
                {
                    if (IsSkillRow(row) && row.SkillType == move.Key) yield return row;
                }
            }
        }

        private static bool IsSkillRow(Row row) => row.Kind == SkillRowKind.Skill || row.Kind == SkillRowKind.Vanilla;

        public static void RefreshPreview()
        {
            if (IsAdminMode) return;
            var player = SkillUiController.CurrentPlayer ?? Player.m_localPlayer;
            var skills = player != null ? player.GetSkills() : null;
            if (skills == null) return;
            foreach (var row in Rows)
            {
                if (row.Object == null || row.Style == null || (row.Kind != SkillRowKind.Attribute && row.Kind != SkillRowKind.Skill)) continue;
                // Both attribute headers and their skill rows use the points queued on the
                // attribute's own skill type. That is the type the header's plus and minus buttons
                // allocate to.
                int allocated = SkillUiController.GetAllocated(AttributeRegistry.GetSkillType(row.Attribute));
                int current = 0;
                if (skills.m_skillData.TryGetValue(row.SkillType, out var skill))
                    current = Mathf.FloorToInt(skill.m_level);
                // The projection is capped at 100. For example, a level of 37.6 floors to 37 and 5
                // queued points give 42, while a level of 98 with 5 queued gives 100.
                int projected = Mathf.Min(current + allocated, 100);
                row.Style.ShowLevel(current, projected, skills.GetSkillLevel(row.SkillType));
            }
        }

        private static void Activate(GameObject obj, SkillRowStyle style, SkillRowKind kind, ref int index)
        {
            if (obj == null) return;
            obj.SetActive(true);
            // The style follows the row's place in the layout, not its original kind. An
            // unattributed skill moved under an attribute is therefore styled as a skill.
            style?.Apply(kind, kind == SkillRowKind.Skill || kind == SkillRowKind.Vanilla);
            var rect = (RectTransform)obj.transform;
            // The index advances here, so callers only need to call Activate in display order.
            rect.anchoredPosition = new Vector2(0f, -(index++) * _dialog.m_spacing);
        }
    }
}
