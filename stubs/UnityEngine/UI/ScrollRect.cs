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

        [SerializeField]
        private RectTransform m_Content;
        [SerializeField]
        private RectTransform m_Viewport;
        [SerializeField]
        private bool m_Horizontal = true;
        [SerializeField]
        private bool m_Vertical = true;

        [SerializeField]
        private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private bool m_Dragging;
        private Vector2 m_PrevContentPosition;
        private Vector2 m_PointerStart;
        private Vector2 m_ContentStart;

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public bool vertical
        {
            get { return m_Vertical; }
            set { m_Vertical = value; }
        }

        private RectTransform viewRect
        {
            get { return m_Viewport != null ? m_Viewport : GetComponent<RectTransform>(); }
        }

        // How far the content reaches past the view on an axis; zero when it fits.
        private float HiddenLength(int axis)
        {
            if (m_Content == null || viewRect == null)
                return 0f;
            float hidden = axis == 0
                ? m_Content.rect.width - viewRect.rect.width
                : m_Content.rect.height - viewRect.rect.height;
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
                ? -m_Content.anchoredPosition.x / hidden
                : 1f - m_Content.anchoredPosition.y / hidden;
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null)
                return;
            float hidden = HiddenLength(axis);
            Vector2 position = m_Content.anchoredPosition;
            if (axis == 0)
                position.x = -value * hidden;
            else
                position.y = (1f - value) * hidden;
            m_Content.anchoredPosition = position;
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
            if (!m_Horizontal)
                position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical)
                position.y = m_Content.anchoredPosition.y;
            m_Content.anchoredPosition = position;
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null)
                return;
            m_Dragging = true;
            m_PointerStart = eventData.position;
            m_ContentStart = m_Content.anchoredPosition;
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
            if (m_Content == null)
                return;
            Vector2 position = m_Content.anchoredPosition;
            Vector2 clamped = new Vector2(
                Mathf.Clamp(position.x, -HiddenLength(0), 0f),
                Mathf.Clamp(position.y, 0f, HiddenLength(1)));
            if (!m_Dragging && clamped != position)
                SetContentAnchoredPosition(clamped);
            if (m_Content.anchoredPosition != m_PrevContentPosition)
            {
                m_PrevContentPosition = m_Content.anchoredPosition;
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }
    }
}
