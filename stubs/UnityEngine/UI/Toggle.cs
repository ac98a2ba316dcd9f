// Stand-in for the Unity engine: on/off UI toggles and the groups that keep one of them on.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField]
        private ToggleGroup m_Group;
        [SerializeField]
        private bool m_IsOn;

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null)
                    m_Group.UnregisterToggle(this);
                m_Group = value;
                if (m_Group != null && IsActive())
                {
                    m_Group.RegisterToggle(this);
                    if (m_IsOn)
                        m_Group.NotifyToggleOn(this, true);
                }
            }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        // Turning off the last toggle that is on in a group that doesn't allow it is refused.
        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
                return;
            bool grouped = m_Group != null && IsActive();
            if (!value && grouped && !m_Group.allowSwitchOff && m_Group.ActiveToggles().All(t => t == this))
                return;
            m_IsOn = value;
            if (value && grouped)
                m_Group.NotifyToggleOn(this, sendCallback);
            if (sendCallback)
                onValueChanged.Invoke(m_IsOn);
        }

        internal void SwitchOffForGroup(bool sendCallback)
        {
            if (!m_IsOn)
                return;
            m_IsOn = false;
            if (sendCallback)
                onValueChanged.Invoke(false);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Group != null)
            {
                m_Group.RegisterToggle(this);
                if (m_IsOn)
                    m_Group.NotifyToggleOn(this, true);
            }
        }

        protected override void OnDisable()
        {
            if (m_Group != null)
                m_Group.UnregisterToggle(this);
            base.OnDisable();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
                return;
            isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        private readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle))
                m_Toggles.Add(toggle);
        }

        internal void UnregisterToggle(Toggle toggle)
        {
            m_Toggles.Remove(toggle);
        }

        internal void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            foreach (var other in m_Toggles.ToArray())
            {
                if (other != toggle)
                    other.SwitchOffForGroup(sendCallback);
            }
        }

        public bool AnyTogglesOn()
        {
            return m_Toggles.Any(t => t.isOn);
        }

        public IEnumerable<Toggle> ActiveToggles()
        {
            return m_Toggles.Where(t => t.isOn).ToArray();
        }

        public void SetAllTogglesOff()
        {
            foreach (var toggle in m_Toggles.ToArray())
                toggle.SwitchOffForGroup(true);
        }
    }
}
