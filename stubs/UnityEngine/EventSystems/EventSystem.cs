// Stand-in for the Unity engine: the event system that holds the selection and raycasts the UI.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(s => s == null);
                return s_Systems.Count > 0 ? s_Systems[0] : null;
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        internal bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        internal void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard || selected == m_CurrentSelected)
                return;
            m_SelectionGuard = true;
            Send<IDeselectHandler>(m_CurrentSelected, h => h.OnDeselect(pointer));
            m_CurrentSelected = selected;
            Send<ISelectHandler>(m_CurrentSelected, h => h.OnSelect(pointer));
            m_SelectionGuard = false;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            GraphicRaycaster.s_Active.RemoveAll(r => r == null);
            foreach (var raycaster in GraphicRaycaster.s_Active.ToArray())
            {
                if (raycaster.IsActive())
                    raycaster.Raycast(eventData, raycastResults);
            }
            var ordered = raycastResults.OrderByDescending(r => r.depth).ToList();
            raycastResults.Clear();
            raycastResults.AddRange(ordered);
        }

        private static void Send<T>(GameObject target, Action<T> call) where T : class
        {
            if (target == null)
                return;
            foreach (var behaviour in target.GetComponents<MonoBehaviour>())
            {
                var handler = behaviour as T;
                if (handler != null && behaviour.isActiveAndEnabled)
                    call(handler);
            }
        }
    }
}
