using Jotunn.Managers;
using SkillsReworked.Systems.Attributes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SkillsReworked.UI.SkillPanel.Admin
{
    /// <summary>
    /// Drags a skill row onto an attribute group heading to reassign it.
    ///
    /// The row is the drag source and the heading is the drop target; a floating label follows
    /// the pointer and the list scrolls when the pointer nears its top or bottom edge.
    /// </summary>
    public class SkillRowDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private Skills.SkillType _type;
        private GameObject _ghost;
        private GameObject _highlighted;

        // Kept so Update can scroll while the pointer rests near an edge.
        private Vector2 _pointer;
        private Camera _eventCamera;
        private bool _dragging;

        private const float EdgeSize = 40f;
        /// <summary>
        /// Measured in viewport heights, so 1.5 scrolls one and a half visible pages each second,
        /// whatever the content length.
        /// </summary>
        private const float EdgeScrollSpeed = 1.5f; // viewports per second

        public static void Attach(GameObject row, Skills.SkillType type)
        {
            SkillRowDragHandler handler = row.GetComponent<SkillRowDragHandler>();
            if (handler == null)
            {
                handler = row.AddComponent<SkillRowDragHandler>();
            }

            handler._type = type;
            // Re-enabled because Detach only disables the handler, and a recycled row may reach
            // here in that state.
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
            // Drags outside admin mode never set _dragging, so the OnDrag and OnEndDrag calls for
            // that gesture do nothing.
            if (SkillListLayout.IsAdminMode == false)
            {
                return;
            }

            RectTransform root = SkillUiController.RootPanel;
            if (root == null)
            {
                return;
            }

            _ghost = GUIManager.Instance.CreateText(
                AttributeMappingService.GetDisplayName(_type),
                root,
                new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f),
                Vector2.zero,
                GUIManager.Instance.AveriaSerifBold,
                18,
                AdminRowDecorations.ChangedColor,
                true,
                Color.black,
                220f,
                30f,
                false);

            _ghost.GetComponent<Text>().raycastTarget = false;
            _dragging = true;

            // Placed straight away, so the ghost does not flash at the panel centre before the
            // first move event.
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

            GameObject header;
            // The header is null when the pointer is not over a heading, which clears any current
            // highlight.
            SkillListLayout.TryGetDropTarget(eventData.pointerCurrentRaycast.gameObject, out _, out header);
            Highlight(header);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (_dragging == false)
            {
                return;
            }

            // Assigns only when dropped on a valid target. A drop anywhere else cancels the move
            // without touching pending state.
            if (SkillListLayout.TryGetDropTarget(eventData.pointerCurrentRaycast.gameObject, out AttributeId? target, out _))
            {
                AdminAssignmentSession.Assign(_type, target);
                AdminRowDecorations.Refresh();
                SkillListLayout.ShowPendingOrder();
            }

            EndDrag();
        }

        private void Update()
        {
            if (_dragging == false)
            {
                return;
            }

            ScrollRect scroll = SkillUiController.CurrentDialog != null
                ? SkillUiController.CurrentDialog.skillListScrollRect
                : null;

            if (scroll == null || scroll.viewport == null)
            {
                return;
            }

            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    scroll.viewport, _pointer, _eventCamera, out Vector2 local) == false)
            {
                return;
            }

            Rect rect = scroll.viewport.rect;
            // The top band scrolls up (positive direction) and the bottom band scrolls down, each
            // EdgeSize units deep inside the viewport.
            float direction = local.y > rect.yMax - EdgeSize
                ? 1f
                : local.y < rect.yMin + EdgeSize ? -1f : 0f;

            if (direction == 0f || scroll.content == null)
            {
                return;
            }

            // Turns the page rate into a normalized rate. For a 300-unit viewport over 1200 units
            // of content, scrollable is 900, so the position moves by 0.5 per second. The floor of
            // 1 avoids dividing by zero when the content fits.
            float scrollable = Mathf.Max(1f, scroll.content.rect.height - rect.height);
            // Unscaled time keeps scrolling going while the game's time scale is zero.
            float delta = EdgeScrollSpeed * rect.height / scrollable * Time.unscaledDeltaTime;
            scroll.verticalNormalizedPosition = Mathf.Clamp01(scroll.verticalNormalizedPosition + direction * delta);
        }

        private void MoveGhost(Camera eventCamera)
        {
            if (_ghost == null)
            {
                return;
            }

            RectTransform ghost = (RectTransform)_ghost.transform;
            RectTransform parent = (RectTransform)ghost.parent;

            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    parent, _pointer, eventCamera, out Vector2 local))
            {
                // Raised by 20 units so the label does not sit under the pointer.
                ghost.anchoredPosition = local + new Vector2(0f, 20f);
            }
        }

        private void Highlight(GameObject header)
        {
            // Returning early avoids clearing and re-tinting the same heading on every drag event.
            if (header == _highlighted)
            {
                return;
            }

            ClearHighlight();

            Image glow = Glow(header);
            if (glow == null)
            {
                return;
            }

            _highlighted = header;
            Color gold = AdminRowDecorations.ChangedColor;
            // Same gold as pending changes, at 0.35 alpha so the heading text stays readable.
            glow.color = new Color(gold.r, gold.g, gold.b, 0.35f);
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
            Transform glow = header != null ? header.transform.Find(AdminRowDecorations.DropGlowName) : null;
            return glow != null ? glow.GetComponent<Image>() : null;
        }

        private void EndDrag()
        {
            _dragging = false;
            ClearHighlight();

            if (_ghost != null)
            {
                Destroy(_ghost);
            }

            // Set to null even after Destroy, so later MoveGhost calls stop straight away.
            _ghost = null;
        }

        private void OnDisable()
        {
            // A panel close or rebuild mid-drag would otherwise leave a ghost behind.
            EndDrag();
        }
    }
}
