/*
 * Holds an integer configuration choice and reports it through two UnityEvents. Setting
 * Configuration fires only the display-update event. OnSelectedConfiguration stores the value
 * without that event and fires only the selection event.
 */
using Peldevio;
using UnityEngine.Events;

namespace Melnovel
{
    public class ActivityConfigurationPanel : BasicBehaviour
    {
        public UnityEventWithInt onConfigurationSelected;
        public UnityEventWithInt onUpdateConfigurationDisplay;

        private int configuration;

        public int Configuration
        {
            get
            {
                return configuration;
            }

            set
            {
                configuration = value;
                onUpdateConfigurationDisplay.Invoke(configuration);
            }
        }

        public void OnSelectedConfiguration(int configuration)
        {
            this.configuration = configuration;

            onConfigurationSelected.Invoke(configuration);
        }
    }
}
