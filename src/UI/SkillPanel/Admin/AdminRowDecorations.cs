using System.Collections.Generic;
using SkillsReworked.Systems.Attributes;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.UI.SkillPanel.Admin
{
    /// <summary>
    /// The admin panel's two additions to the game's rows - a gold glow behind an attribute
    /// heading and an XP toggle on a skill row - plus the code that tears them all down.
    /// </summary>
    public static class AdminRowDecorations
    {
        /// <summary>Gold accent, matching the game's unspent-point highlight.</summary>
        public static readonly Color ChangedColor = new Color(1f, 0.85f, 0.2f, 1f);

        public const string DropGlowName = "SkillsReworked_DropGlow";

        private sealed class Decorated
        {
            public GameObject Row;
            public Skills.SkillType Type;
            public bool IsAttribute;
            public TMP_Text Name;
            public Color NameColor;
            public Text XpLabel;
            public GameObject XpButton;
            /// <summary>
            /// Everything created for this row, destroyed in DestroyAll. The row object itself is
            /// never destroyed, because it belongs to the game's list.
            /// </summary>
            public readonly List<GameObject> Added = new List<GameObject>();
        }

        private static readonly List<Decorated> Rows = new List<Decorated>();
        private static readonly Vector2 Left = new Vector2(0f, 0.5f);

        public static void DecorateAttribute(RectTransform row, AttributeId attribute)
        {
            Decorated decorated = Begin(row);
            decorated.IsAttribute = true;

            // Hit-transparent, Image-backed, so the inherited raycastTarget is forced off.
            decorated.Added.Add(CreateDropGlow(row));
        }

        /// <summary>
        /// Stretch, first sibling and hit-transparent, which are the only properties the
        /// highlight and the attribute drag retarget both depend on.
        /// </summary>
        public static GameObject CreateDropGlow(RectTransform row)
        {
            // Named so SkillRowDragHandler.Glow can find it with transform.Find; renaming it
            // breaks the drop highlight.
            GameObject glow = new GameObject(DropGlowName, typeof(RectTransform), typeof(Image));
            RectTransform rect = (RectTransform)glow.transform;
            rect.SetParent(row, false);
            // As first sibling it draws behind the row's own text and icons.
            rect.SetAsFirstSibling();

            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            Image image = glow.GetComponent<Image>();
            // Starts fully transparent and stays invisible until a drag hovers over this heading.
            image.color = Color.clear;
            image.raycastTarget = false;
            return glow;
        }

        public static void DecorateSkill(RectTransform row, Skills.SkillType type)
        {
            Decorated decorated = Begin(row);
            decorated.Type = type;

            decorated.XpButton = GUIManager.Instance.CreateButton(
                "XP",
                row,
                Left,
                Left,
                new Vector2(124f, 0f),
                26f,
                22f);

            decorated.XpButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                AdminAssignmentSession.ToggleXp(type);
                Refresh();
            });

            decorated.XpLabel = decorated.XpButton.GetComponentInChildren<Text>();
            decorated.Added.Add(decorated.XpButton);

            // The handler is reused if one is already on this recycled row, and it is re-enabled
            // with the new type.
            SkillRowDragHandler.Attach(row.gameObject, type);
        }

        public static void Refresh()
        {
            foreach (Decorated row in Rows)
            {
                if (row.Row == null)
                {
                    continue;
                }

                if (row.IsAttribute)
                {
                    // Header rows carry no changed state and are never retinted.
                    continue;
                }

                AttributeId? target = AdminAssignmentSession.GetEffectiveAttribute(row.Type);
                bool changed = AdminAssignmentSession.IsAttributeChanged(row.Type)
                              || AdminAssignmentSession.IsXpChanged(row.Type);

                // The XP toggle shows only for ungrouped skills, matching Assign, which drops XP
                // choices for grouped ones.
                row.XpButton.SetActive(target == null);

                // White for XP-paid, grey for level-only, gold while pending.
                bool xp = AdminAssignmentSession.GetEffectiveXp(row.Type);
                row.XpLabel.color = AdminAssignmentSession.IsXpChanged(row.Type)
                    ? ChangedColor
                    : (xp ? Color.white : Color.gray);

                // The name itself is recoloured to mark a pending change.
                if (row.Name != null)
                {
                    row.Name.color = changed ? ChangedColor : row.NameColor;
                }
            }
        }

        /// <summary>
        /// Destructive by design: every added control is destroyed and every name colour is
        /// restored. Required before the shared skills panel is returned to the player, and
        /// before a rebuild that reuses recycled rows.
        /// </summary>
        public static void DestroyAll()
        {
            foreach (Decorated row in Rows)
            {
                foreach (GameObject added in row.Added)
                {
                    if (added != null)
                    {
                        Object.Destroy(added);
                    }
                }

                if (row.Name != null)
                {
                    row.Name.color = row.NameColor;
                }

                if (row.Row != null)
                {
                    // The handler is disabled rather than destroyed, so any drag in progress ends
                    // and the ghost is removed.
                    SkillRowDragHandler.Detach(row.Row);
                }
            }

            Rows.Clear();
        }

        private static Decorated Begin(RectTransform row)
        {
            Decorated decorated = new Decorated
            {
                Row = row.gameObject,
                Name = Utils.FindChild(row, "name", Utils.IterativeSearchType.DepthFirst)?.GetComponent<TMP_Text>()
            };

            if (decorated.Name != null)
            {
                // The original colour is saved on the first decoration and restored on teardown
                // and when a change is reverted.
                decorated.NameColor = decorated.Name.color;
            }

            Rows.Add(decorated);
            return decorated;
        }
    }
}
