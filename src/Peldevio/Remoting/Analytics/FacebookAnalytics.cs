/*
 * Reports subscription purchases to Facebook as a purchase amount. User changes, generic events,
 * views and properties are ignored, as are purchases that are not subscriptions.
 */
using System.Collections.Generic;

using Facebook.Unity;

using Peldevio.Monetization.Internal;
using Peldevio.Remoting.User;
using Peldevio.Utility;

namespace Peldevio.Remoting.Analytics
{
	using static Peldevio.Utility.Extensions;
	using Peldevio.Utility.Collections;

	public class FacebookAnalytics : BasicObject, IAnalyticsService, IUserModelListener
	{
		public FacebookAnalytics()
		{
		}

		public void OnUserModelChanged(IUserModel user)
		{
		}

		public void LogEvent(string name, Dictionary<string, object> parameters)
		{
			//not yet implemented
		}
		
		public void LogPurchase(IPurchase purchase)
		{
            // Only the proceeds are sent; product and transaction details are not passed on.
            if (purchase is ISubscriptionPurchase)
            {
				var subscription = purchase as ISubscriptionPurchase;
				FB.LogPurchase(subscription.Proceeds);
			}
		}

		public void View(string name, string type)
		{
			//not yet implemented
		}
		
		public void Set(string name, object value)
		{
			//not yet implemented
		}
	}
}
