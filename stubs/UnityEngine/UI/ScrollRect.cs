// Stand-in for the Unity engine: a scroll view that moves its content under a viewport by dragging or by position.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        private bool m_Dragging;
        private Vector2 m_PrevContentPosition;
        private Vector2 m_PointerStart;
        private Vector2 m_ContentStart;

        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public bool vertical { get; set; } = true;

        private RectTransform viewRect
        {
            get { return viewport != null ? viewport : GetComponent<RectTransform>(); }
        }

        // How far the content reaches past the view on an axis; zero when it fits.
        private float HiddenLength(int axis)
        {
            if (content == null || viewRect == null)
                return 0f;
            float hidden = axis == 0
                ? content.rect.width - viewRect.rect.width
                : content.rect.height - viewRect.rect.height;
            return Mathf.Max(0f, hidden);
        }

        // The content is anchored at the view's top left: x runs from 0 to -hidden as the view
        // scrolls right (0 to 1), y from hidden to 0 as it scrolls up (0 to 1).
        private float GetNormalizedPosition(int axis)
        {
            float hidden = HiddenLength(axis);
            if (hidden <= 0f)
                return axis == 0 ? 0f : 1f;
            return axis == 0
                ? -content.anchoredPosition.x / hidden
                : 1f - content.anchoredPosition.y / hidden;
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (content == null)
                return;
            float hidden = HiddenLength(axis);
            Vector2 position = content.anchoredPosition;
            if (axis == 0)
                position.x = -value * hidden;
            else
                position.y = (1f - value) * hidden;
            content.anchoredPosition = position;
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(GetNormalizedPosition(0), GetNormalizedPosition(1)); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!vertical)
                position.y = content.anchoredPosition.y;
            content.anchoredPosition = position;
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null)
                return;
            m_Dragging = true;
            m_PointerStart = eventData.position;
            m_ContentStart = content.anchoredPosition;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || !IsActive())
                return;
            SetContentAnchoredPosition(m_ContentStart + (eventData.position - m_PointerStart));
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            m_Dragging = false;
        }

        // Out of a drag, content dragged past either end is brought back within range; any move of
        // the content since the last frame is reported to onValueChanged.
        protected virtual void LateUpdate()
        {
            if (content == null)
                return;
            Vector2 position = content.anchoredPosition;
            Vector2 clamped = new Vector2(
                Mathf.Clamp(position.x, -HiddenLength(0), 0f),
                Mathf.Clamp(position.y, 0f, HiddenLength(1)));
            if (!m_Dragging && clamped != position)
                SetContentAnchoredPosition(clamped);
            if (content.anchoredPosition != m_PrevContentPosition)
            {
                m_PrevContentPosition = content.anchoredPosition;
                onValueChanged.Invoke(normalizedPosition);
            }
        }
    }
}
