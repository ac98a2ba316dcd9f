/*
 * Reports subscription purchases to AppsFlyer as rich events whose names encode sandbox, trial,
 * renewal and period. It also sets the AppsFlyer customer user id from the user model. Generic
 * events, views and properties are ignored, and so are purchases that are not subscriptions.
 */
using System.Collections.Generic;
using System.Globalization;

using Peldevio.Monetization;
using Peldevio.Monetization.Internal;
using Peldevio.Remoting.User;
using Peldevio.Utility;

namespace Peldevio.Remoting.Analytics
{
	using static Peldevio.Utility.Extensions;
	using Peldevio.Utility.Collections;

	public class AppsFlyerAnalytics : BasicObject, IAnalyticsService, IUserModelListener
	{
		public AppsFlyerAnalytics()
		{
		}

		public void OnUserModelChanged(IUserModel user)
		{
			// Reads user.Identity directly, so the user model must not be null here.
			AppsFlyer.setCustomerUserID(user.Identity.CommonUserId);
		}

		public void LogEvent(string name, Dictionary<string, object> parameters)
		{
			//not yet implemented
		}
		
		public void LogPurchase(IPurchase purchase)
		{
            if (purchase is ISubscriptionPurchase)
            {
				var subscription = purchase as ISubscriptionPurchase;
				
				// Name pieces are joined without separators, e.g. a sandbox yearly trial of
				// product a.b.annual gives af_sandbox_trial1year_annual, and a live monthly
				// renewal gives af_renewed1month.
				string eventName = "af_";
				eventName += subscription.IsSandbox ? "sandbox_" : "";
				
				//reporting any non-trial first-month purchase as a purchase would provide quality assurance information in the system
				eventName += (subscription.IsFreeTrial ? "trial" : (subscription.IsRenewal ? "renewed" : "purchase"));
				// Any period other than yearly is reported as 1month.
				eventName += (subscription.Period == SubscriptionPeriod.Yearly) ? "1year" : "1month";
				eventName += (subscription.IsFreeTrial ? "_" + subscription.ProductId.Split('.').Last() : "");

				// Proceeds are formatted with the invariant culture, so the decimal separator is a
				// dot whatever the device locale.
				var eventValues = new Dictionary<string, string>
				{
				    { "af_revenue", string.Format(CultureInfo.InvariantCulture, "{0}", subscription.Proceeds) },
				    { "af_content_id", subscription.ProductId },
				    { "af_currency", "USD" }
				};
				AppsFlyer.trackRichEvent(eventName, eventValues);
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
