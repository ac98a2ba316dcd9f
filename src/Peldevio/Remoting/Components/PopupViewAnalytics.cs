using Peldevio.Remoting.Analytics;
using UnityEngine;
using System;

namespace Peldevio.Remoting.Components
{
    public class PopupViewAnalytics : ViewAnalytics
    {
        private Tuple<string,string> previousView;

        protected override void EnterView()
        {
            // Keep track of the previous view
            previousView = CurrentViewTracker.currentLoggedView;
            base.EnterView();
        }

        protected override void ExitView()
        {
            base.ExitView();

            // If we have a history, set it as the current view on popup view close
            if (previousView != null)
            {
                CurrentViewTracker.SetCurrentForHistory(previousView.Item1, previousView.Item2, false);
            }
        }
    }
}
