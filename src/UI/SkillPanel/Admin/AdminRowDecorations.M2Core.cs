/*
 * Adds the admin controls to skill list rows and keeps track of them so they can be recoloured and
 * removed. Each DecorateAttribute or DecorateSkill call records a Decorated entry through Begin,
 * which also remembers the row's name text and its original colour. Refresh recolours skill rows
 * from AdminAssignmentSession and shows the XP button only for skills with no effective attribute.
 * DestroyAll destroys the added objects, restores name colours, detaches the drag handlers and
 * forgets every entry.
 */
using System;
using System.Collections.Generic;
using M2Core.UI;
using SkillsReworked.Systems.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.UI.SkillPanel.Admin
{
    /// <summary>
    /// The admin-only additions to the skill rows: a drop highlight on the attribute headers,
    /// and a drag handler and XP switch on the skill rows. Every object added here is kept and
    /// destroyed by exact reference.
    /// </summary>
    public static class AdminRowDecorations
    {
        /// <summary>
        /// Shared tint for pending changes. The drag ghost also uses it, and the drop glow uses it
        /// at partial alpha.
        /// </summary>
        public static readonly Color ChangedColor = new Color(1f, 0.85f, 0.2f, 1f);

        /// <summary>
        /// SkillRowDragHandler finds a header's glow by this child name, so the two must match.
        /// </summary>
        public const string DropGlowName = "SkillsReworked_DropGlow";

        /// <summary>
        /// Entries are never deduplicated: decorating the same row twice adds two entries, which
        /// stay until DestroyAll clears the list.
        /// </summary>
        private static readonly List<Decorated> Rows = new List<Decorated>();
        private static readonly Vector2 Left = new Vector2(0f, 0.5f);

        private class Decorated
        {
            public GameObject Row;
            public Skills.SkillType Type;
            public bool IsAttribute;
            public TMPro.TMP_Text Name;
            public Color NameColor;
            public Text XpLabel;
            public GameObject XpButton;
            /// <summary>
            /// Only objects recorded here are destroyed on teardown. The row itself is not in this
            /// list, and its drag handler is only disabled.
            /// </summary>
            public readonly List<GameObject> Added = new List<GameObject>();
        }

        public static void DecorateAttribute(RectTransform row, AttributeId attribute)
        {
            Decorated decorated = Begin(row);
            decorated.IsAttribute = true;
            decorated.Added.Add(CreateDropGlow(row));
        }

        /// <summary>
        /// The tint shown while an assignment drag hovers the header. Transparent until a drag
        /// highlights it.
        /// </summary>
        public static GameObject CreateDropGlow(RectTransform row)
        {
            GameObject glow = new GameObject(DropGlowName, typeof(RectTransform), typeof(Image));
            RectTransform rect = (RectTransform)glow.transform;
            rect.SetParent(row, false);
            rect.SetAsFirstSibling();   // behind the attribute name, which shares the row
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            Image image = glow.GetComponent<Image>();
            // Starts transparent and ignores raycasts, so it neither shows nor blocks a drop until
            // highlighted.
            image.color = Color.clear;
            image.raycastTarget = false;
            return glow;
        }

        public static void DecorateSkill(RectTransform row, Skills.SkillType type)
        {
            Decorated decorated = Begin(row);
            decorated.Type = type;

            // Placed 124 units right of the row's left-centre anchor.
            decorated.XpButton = UiButton.Create(row, "XP",
                UiPlacement.At(Left, new Vector2(26f, 22f), new Vector2(124f, 0f))).gameObject;
            // The lambda captures the type parameter, so each button toggles its own skill;
            // Refresh then recolours every row.
            decorated.XpButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                AdminAssignmentSession.ToggleXp(type);
                Refresh();
            });

            decorated.XpLabel = decorated.XpButton.GetComponentInChildren<Text>();
            decorated.Added.Add(decorated.XpButton);

            // Attach reuses any handler already on the row and re-enables it.
            SkillRowDragHandler.Attach(row.gameObject, type);
        }

        /// <summary>
        /// Re-reads every skill's effective state and recolours its row.
        /// </summary>
        public static void Refresh()
        {
            foreach (Decorated decorated in Rows)
            {
                // Destroyed rows are skipped, because Unity compares destroyed objects as null.
                if (decorated.Row == null)
                {
                    continue;
                }

                // Attribute headers carry only a glow and have nothing to recolour.
                if (decorated.IsAttribute)
                {
                    continue;
                }

                AttributeId? effective = AdminAssignmentSession.GetEffectiveAttribute(decorated.Type);
                bool changed = AdminAssignmentSession.IsAttributeChanged(decorated.Type) || AdminAssignmentSession.IsXpChanged(decorated.Type);

                // Offered whenever the skill has no stat, including one that just freed up.
                decorated.XpButton.SetActive(effective == null);
                // The XP label is gold while a switch is pending. Otherwise it is white when the
                // skill effectively grants XP and grey when it does not.
                bool grants = AdminAssignmentSession.GetEffectiveXp(decorated.Type);
                decorated.XpLabel.color = AdminAssignmentSession.IsXpChanged(decorated.Type) ? ChangedColor : (grants ? Color.white : Color.gray);
                if (decorated.Name != null)
                {
                    // The name turns gold if either kind of change is pending for the skill;
                    // otherwise it returns to its remembered colour.
                    decorated.Name.color = changed ? ChangedColor : decorated.NameColor;
                }
            }
        }

        /// <summary>Puts the rows back exactly as the hooks built them, for when the mode turns off.</summary>
        public static void DestroyAll()
        {
            foreach (Decorated decorated in Rows)
            {
                foreach (GameObject added in decorated.Added)
                {
                    if (added != null)
                    {
                        // The null check skips objects that were already destroyed along with
                        // their row.
                        UnityEngine.Object.Destroy(added);
                    }
                }

                if (decorated.Name != null)
                {
                    // Restores the name's original colour so no row stays highlighted once the mode closes.
                    decorated.Name.color = decorated.NameColor;
                }

                if (decorated.Row != null)
                {
                    // Detach ends any drag in progress and disables the handler rather than
                    // removing it, so a later Attach reuses it.
                    SkillRowDragHandler.Detach(decorated.Row);
                }
            }

            Rows.Clear();
        }

        private static Decorated Begin(RectTransform row)
        {
            Decorated decorated = new Decorated
            {
                Row = row.gameObject,
                Name = Utils.FindChild(row, "name", Utils.IterativeSearchType.DepthFirst)?.GetComponent<TMPro.TMP_Text>()
            };
            if (decorated.Name != null)
            {
                decorated.NameColor = decorated.Name.color;
            }

            Rows.Add(decorated);
            return decorated;
        }
    }
}
