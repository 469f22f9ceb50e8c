/*
 * Adjusts the layout of a skill-panel row cloned from a template. The first lookup attaches this
 * component and records the row's original icon, name and level-text geometry. Each later Apply
 * recomputes positions and sizes from that recorded baseline, so repeated calls or a change of
 * kind never stack offsets. Skill rows get an indent and a smaller square icon, while attribute
 * rows keep the original icon and a capped name width. ShowLevel writes the level number and total
 * bar, switching to the planned color whenever a pending level differs from the current one.
 */
using SkillsReworked.Systems.Attributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.UI.SkillPanel
{
    /// <summary>
    /// Restyles a cloned skill row according to its kind: attribute headers keep
    /// the vanilla bigger icon; skill rows shift to the indented smaller
    /// attribute-member style.
    /// </summary>
    public class SkillRowStyle : MonoBehaviour
    {
        // The attribute header name gives back the 18px indent so its longest
        // name (CARDIOVASCULAR) stays on one line within the managed column.
        private const float HeaderNameWidth = 96f;
        private const float SkillIndent = 18f; // header name right edge (133) + 18 = 151 = match name indent
        private const float SkillIconSize = 26f;
        private const float AdminNameRight = 109f; // admin button left edge (119) - 10px gap

        private RectTransform _iconBkg;
        private RectTransform _icon;
        private RectTransform _name;
        private Vector2 _iconBkgPos;
        private Vector2 _iconBkgSize;
        private Vector2 _iconSize;
        private Vector2 _namePos;
        private float _nameWidth;
        private TMP_Text _levelText;
        private Color _levelColor;
        private GuiBar _totalBar;

        /// <summary>
        /// Capture runs only when the component is first added, so the baseline is the row as it
        /// was on its first lookup; later calls return the same instance without re-reading any
        /// geometry.
        /// </summary>
        public static SkillRowStyle For(GameObject row)
        {
            SkillRowStyle style = row.GetComponent<SkillRowStyle>();
            if (style == null)
            {
                style = row.AddComponent<SkillRowStyle>();
                style.Capture();
            }
            return style;
        }

        private void Capture()
        {
            _iconBkg = Utils.FindChild(transform, "icon_bkg") as RectTransform;
            _icon = Utils.FindChild(transform, "icon") as RectTransform;
            _name = Utils.FindChild(transform, "name") as RectTransform;
            if (_iconBkg != null)
            {
                _iconBkgPos = _iconBkg.anchoredPosition;
                _iconBkgSize = _iconBkg.sizeDelta;
            }
            if (_icon != null) _iconSize = _icon.sizeDelta;
            if (_name != null)
            {
                _namePos = _name.anchoredPosition;
                // The width is read from the rect rather than from sizeDelta, so it stays correct
                // when the name is stretched by its anchors.
                _nameWidth = _name.rect.width;
            }
            _levelText = Utils.FindChild(transform, "leveltext")?.GetComponent<TMP_Text>();
            if (_levelText != null) _levelColor = _levelText.color;
            _totalBar = Utils.FindChild(transform, "levelbar_total")?.GetComponent<GuiBar>();
        }

        public void Apply(SkillRowKind kind)
        {
            Apply(kind, false);
        }

        public void Apply(SkillRowKind kind, bool admin)
        {
            bool skill = kind == SkillRowKind.Skill;
            float indent = skill ? SkillIndent : 0f;

            if (_iconBkg != null)
            {
                _iconBkg.anchoredPosition = _iconBkgPos + new Vector2(indent, 0f);
                _iconBkg.sizeDelta = skill
                    ? new Vector2(SkillIconSize, SkillIconSize)
                    : _iconBkgSize;
            }
            if (_icon != null)
            {
                _icon.sizeDelta = skill
                    ? new Vector2(SkillIconSize, SkillIconSize)
                    : _iconSize;
            }
            // Skill and Attribute rows keep whatever level-text color ShowLevel last set; any
            // other kind gets the captured color back.
            if (_levelText != null && kind != SkillRowKind.Attribute && kind != SkillRowKind.Skill)
            {
                _levelText.color = _levelColor;
            }
            if (_name != null)
            {
                // The name's left edge is recovered from its pivot, so the width can change while
                // that edge stays in place. For example, with pivot 0.5, captured x of 100 and
                // width 120, a skill row gets left 58 and width 102, so x becomes 58 + 51 = 109.
                // In admin mode the width is max(20, 109 − 58) = 51.
                float left = _namePos.x - (_name.pivot.x * _nameWidth) + indent;
                float width = admin
                    ? Mathf.Max(20f, AdminNameRight - left)
                    : kind == SkillRowKind.Attribute
                        ? Mathf.Min(_nameWidth, HeaderNameWidth)
                        : _nameWidth - indent;
                _name.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
                _name.anchoredPosition = new Vector2(left + (_name.pivot.x * width), _namePos.y);
            }
        }

        public void ShowLevel(int currentLevel, int plannedLevel, float totalLevel)
        {
            bool planned = plannedLevel != currentLevel;
            if (_levelText != null)
            {
                _levelText.text = (planned ? plannedLevel : currentLevel).ToString();
                _levelText.color = planned ? SkillUiController.PlannedColor : _levelColor;
            }
            // The bar shows the larger of the real and planned level as a fraction of 100; for
            // example, a total of 35.4 with a planned level of 40 fills it to 0.40.
            if (_totalBar != null) _totalBar.SetValue(Mathf.Max(totalLevel, plannedLevel) / 100f);
        }
    }
}
