/*
 * When the object is enabled, reports the controller's current view, or its initial view if none
 * is current, to CurrentViewTracker, using that view's loggable name and type.
 */
using System;
using UnityEngine;

namespace Peldevio {
    public class StackControllerOnenableLogger : MonoBehaviour
    {
        [SerializeField]
        private StackNavigationController controller;

        private void OnEnable()
        {
            LogCurrentView();
        }

        private void LogCurrentView()
        {
            View currentView = controller.CurrentView;
            // Throws if the chosen view lacks the component, because GetComponent then returns
            // null.
            Remoting.Analytics.IAnalyticsLoggableView loggableView = currentView == null ? controller.InitialView.gameObject.GetComponent<Remoting.Analytics.IAnalyticsLoggableView>() : currentView.gameObject.GetComponent<Remoting.Analytics.IAnalyticsLoggableView>();

            CurrentViewTracker.SetCurrentForHistory(loggableView.Name, loggableView.Type, false);
        }
    }

}
