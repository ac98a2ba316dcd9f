using Peldevio.Remoting.User;
using Peldevio.Utility;
using Peldevio.Utility.Collections;
using System.Collections.Generic;

namespace Peldevio.Remoting.Analytics
{
    public class FlurryAnalytics : BasicObject, IAnalyticsService, IUserModelListener
    {
        #region IUserModelListener
        public void OnUserModelChanged(IUserModel user)
        {
            Log.Message("FlurryAnalytics.OnUserModelChanged(" + (user == null ? "null" : user.ToString()) + ")");
            TORVONO.FlurryAnalytics.Instance.SetUserId(user.Identity.CommonUserId);
        }
        #endregion

        #region IAnalyticsService
        public void LogEvent(string name, Dictionary<string, object> parameters)
        {
            if (parameters == null || parameters.IsEmpty()) {
                TORVONO.FlurryAnalytics.Instance.LogEvent (name);
            } else {
                // Convert values to strings and call SDK.
                Dictionary<string, string> stringParameters = new Dictionary<string, string> ();
                foreach (var keyValue in parameters) {
                    stringParameters [keyValue.Key] = (keyValue.Value != null ? keyValue.Value.ToString () : null);
                }
                TORVONO.FlurryAnalytics.Instance.LogEventWithParameters (name, stringParameters);
            }
        }

        public void LogPurchase(Monetization.Internal.IPurchase purchase)
        {
        }

        // "name" refers to the name of the view.
        // "type" is the type of the view - i.e. MAIN MENU, POPUP, etc.

        public void View(string name, string type)
        {
            // No special implementation for Flurry at the moment
        }

        public void Set(string name, object value)
        {
            // No special implementation for Flurry at the moment
        }

        private static void FlurryLogVersion(string appVersion){
            TORVONO.FlurryAnalytics.Instance.SetAppVersion(appVersion);
        }
        private static void FlurryLogUserGender(string gender){
            //If admitted gender is null do nothing
            if(gender == "male"){
                TORVONO.FlurryAnalytics.Instance.SetGender(TORVONO.FlurryAnalytics.Gender.Male);
            }else if (gender == "female"){
                TORVONO.FlurryAnalytics.Instance.SetGender(TORVONO.FlurryAnalytics.Gender.Female);
            }
        }
        #endregion
    }
}
