/*
 * A component on each skill row that lets the admin drag it onto an attribute header. OnBeginDrag
 * creates a ghost label on the root panel. OnDrag moves the ghost and tints the header under the
 * pointer through that header's glow child. OnEndDrag asks SkillListLayout for a drop target,
 * records the assignment, refreshes the rows and shows the pending order. Update scrolls the list
 * while the pointer sits near the viewport's top or bottom edge, using the last pointer position
 * stored by OnDrag. EndDrag, which also runs on disable, clears the tint and destroys the ghost.
 */
using System;
using M2Core.UI;
using SkillsReworked.Systems.Attributes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SkillsReworked.UI.SkillPanel.Admin
{
    /// <summary>
    /// Drags a skill row onto an attribute header: carries a ghost label, highlights the
    /// header under the pointer, and on drop records the new assignment in the draft.
    /// </summary>
    public class SkillRowDragHandler : MonoBehaviour, UnityEngine.EventSystems.IBeginDragHandler, UnityEngine.EventSystems.IDragHandler, UnityEngine.EventSystems.IEndDragHandler
    {
        private Skills.SkillType _type;
        private GameObject _ghost;
        /// <summary>
        /// The header currently tinted, kept so the tint can be cleared when the pointer moves off
        /// or the drag ends.
        /// </summary>
        private GameObject _highlighted;
        /// <summary>The pointer's last position and camera, kept so the list can edge-scroll every frame without waiting for the pointer to move.</summary>
        private Vector2 _pointer;
        private Camera _eventCamera;
        /// <summary>
        /// Set only once OnBeginDrag has created the ghost. The other handlers do nothing while it
        /// is false, so a drag begun outside admin mode or without a panel is ignored until it
        /// ends.
        /// </summary>
        private bool _dragging;

        /// <summary>Height of the band at the top and bottom of the list that scrolls it while dragging.</summary>
        private const float EdgeSize = 40f;
        private const float EdgeScrollSpeed = 1.5f;

        public static void Attach(GameObject row, Skills.SkillType type)
        {
            SkillRowDragHandler handler = row.GetComponent<SkillRowDragHandler>();
            if (handler == null)
            {
                handler = row.AddComponent<SkillRowDragHandler>();
            }

            handler._type = type;
            // Re-enabling undoes an earlier Detach.
            handler.enabled = true;
        }

        public static void Detach(GameObject row)
        {
            SkillRowDragHandler handler = row.GetComponent<SkillRowDragHandler>();
            if (handler != null)
            {
                handler.EndDrag();
                handler.enabled = false;
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (SkillListLayout.IsAdminMode == false)
            {
                return;
            }

            RectTransform panel = SkillUiController.RootPanel;
            if (panel == null)
            {
                return;
            }

            // Parented to the panel so the ghost can follow the pointer anywhere over it.
            Text label = UiText.Create(panel, AttributeMappingService.GetDisplayName(_type),
                UiPlacement.Center(new Vector2(220f, 30f), Vector2.zero),
                UiTextStyle.Body.WithSize(18).WithColor(AdminRowDecorations.ChangedColor).WithAlignment(TextAnchor.UpperLeft));
            label.raycastTarget = false;

            _ghost = label.gameObject;
            _dragging = true;
            // Calling OnDrag immediately places the ghost and the tint before the pointer first
            // moves.
            OnDrag(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_dragging == false)
            {
                return;
            }

            _pointer = eventData.position;
            _eventCamera = eventData.pressEventCamera;

            MoveGhost(_eventCamera);
            // Only the header output is used here. A null header clears any existing tint.
            SkillListLayout.TryGetDropTarget(eventData.pointerCurrentRaycast.gameObject, out _, out GameObject header);
            Highlight(header);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (_dragging == false)
            {
                return;
            }

            // A drop outside any target changes nothing in the draft, but the ghost is still
            // removed.
            if (SkillListLayout.TryGetDropTarget(eventData.pointerCurrentRaycast.gameObject, out AttributeId? attribute, out _))
            {
                AdminAssignmentSession.Assign(_type, attribute);
                AdminRowDecorations.Refresh();
                SkillListLayout.ShowPendingOrder();
            }

            EndDrag();
        }

        // Per-frame because the event system stops dispatching Drag events while the pointer
        // is still, and holding a skill near the edge should keep scrolling the list.
        private void Update()
        {
            if (!_dragging)
            {
                return;
            }

            UnityEngine.UI.ScrollRect scroll = SkillUiController.CurrentDialog != null ? SkillUiController.CurrentDialog.skillListScrollRect : null;
            if (scroll == null || scroll.viewport == null)
            {
                return;
            }

            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(scroll.viewport, _pointer, _eventCamera, out Vector2 local) == false)
            {
                return;
            }

            Rect viewport = scroll.viewport.rect;
            // The direction is +1 within EdgeSize of the top and -1 within EdgeSize of the bottom,
            // otherwise 0. In a ScrollRect, a verticalNormalizedPosition of 1 is the top.
            float direction = local.y > viewport.yMax - EdgeSize ? 1f : (local.y < viewport.yMin + EdgeSize ? -1f : 0f);
            if (direction == 0f || scroll.content == null)
            {
                return;
            }

            // Taking the max with 1 avoids dividing by zero or by a negative height when the
            // content fits inside the viewport.
            float scrollable = UnityEngine.Mathf.Max(1f, scroll.content.rect.height - viewport.height);
            // Converts a speed measured in viewport heights per second into normalized units. For
            // example, with a 400-unit viewport and 1200 units of content, scrollable is 800 and
            // the step is 1.5 × 400 / 800 = 0.75 per second, about 600 content units per second.
            float step = EdgeScrollSpeed * viewport.height / scrollable * Time.unscaledDeltaTime;
            scroll.verticalNormalizedPosition = UnityEngine.Mathf.Clamp01(scroll.verticalNormalizedPosition + direction * step);
        }

        private void MoveGhost(Camera camera)
        {
            if (_ghost == null)
            {
                return;
            }

            RectTransform ghostRect = (RectTransform)_ghost.transform;
            // The ghost's parent is the panel it was created under in OnBeginDrag.
            RectTransform panelRect = (RectTransform)ghostRect.parent;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(panelRect, _pointer, camera, out Vector2 local))
            {
                // The 20-unit lift keeps the label just above the pointer.
                ghostRect.anchoredPosition = local + new Vector2(0f, 20f);
            }
        }

        private void Highlight(GameObject header)
        {
            // Returning early for the same header keeps the tint from being reset on every drag
            // event.
            if (header == _highlighted)
            {
                return;
            }

            // The old tint is cleared first, so moving onto something without a glow leaves
            // nothing highlighted.
            ClearHighlight();

            Image glow = Glow(header);
            if (glow == null)
            {
                return;
            }

            _highlighted = header;
            Color c = AdminRowDecorations.ChangedColor;
            // The change colour at 35% alpha.
            glow.color = new Color(c.r, c.g, c.b, 0.35f);
        }

        private void ClearHighlight()
        {
            Image glow = Glow(_highlighted);
            if (glow != null)
            {
                glow.color = Color.clear;
            }

            _highlighted = null;
        }

        private static Image Glow(GameObject header)
        {
            // Transform.Find with a plain name searches only direct children, so the glow must sit
            // directly under the header.
            Transform found = header != null ? header.transform.Find(AdminRowDecorations.DropGlowName) : null;
            return found != null ? found.GetComponent<Image>() : null;
        }

        private void EndDrag()
        {
            _dragging = false;
            ClearHighlight();

            if (_ghost != null)
            {
                UnityEngine.Object.Destroy(_ghost);
            }

            _ghost = null;
        }

        private void OnDisable()
        {
            // Disabling mid-drag, as Detach does, removes the ghost and the tint so nothing is
            // left on screen.
            EndDrag();
        }
    }
}
