/*
 * Sends analytics to Firebase Analytics. Every event goes through LogEvent, which converts the
 * caller's parameters with ToFirebaseParameter and adds fixed context parameters about identity,
 * access, partner branding, screen orientation and experiments. Purchases become a generic
 * purchase event plus a type-specific one, and views set the current screen and are also logged as
 * a view event. Set writes a user property as text. The common user id comes from the last
 * OnUserModelChanged call, while the AppsFlyer id is read once when the object is built.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Firebase.Analytics;

using Peldevio.Config;
using Peldevio.Monetization;
using Peldevio.Monetization.Internal;
using Peldevio.Remoting.User;
using Peldevio.Utility;

namespace Peldevio.Remoting.Analytics
{
	using static Peldevio.Utility.Extensions;
	using Peldevio.Utility.Collections;
	using Parameter = Firebase.Analytics.Parameter;

	public class FirebaseAnalytics : BasicObject, IAnalyticsService, IUserModelListener
	{
		/// <summary>
		/// Read only in the constructor, so a later change in the AppsFlyer id is not picked up.
		/// </summary>
		string AppsFlyerId { get; set; }
		/// <summary>
		/// Null until a user model arrives, or after a null one; ToFirebaseParameter then sends it
		/// as an empty string.
		/// </summary>
		string CommonUserId { get; set; }			
		
		/// <summary>
		/// Longest string kept per parameter; ToFirebaseParameterString cuts longer strings to
		/// their last 100 characters.
		/// </summary>
		const int MaximumParameterValueLength = 100;

		public FirebaseAnalytics()
		{
			AppsFlyerId = AppsFlyer.getAppsFlyerId();
		}

		public void OnUserModelChanged(IUserModel user)
		{
			Peldevio.Utility.Log.Message("FirebaseAnalytics.OnUserChanged(" + (user == null ? "null" : user.ToString()) + ")");
			CommonUserId = user?.Identity.CommonUserId;
		}

		/// <summary>
		/// The parameters dictionary is enumerated directly, so it must not be null.
		/// </summary>
		public void LogEvent(string name, Dictionary<string, object> parameters)
		{
            Peldevio.Utility.Log.Message("FirebaseAnalytics.LogEvent(" + name + ", ...)");
			
			var firebaseParameters = new List<Parameter>();
			foreach (var parameter in parameters)
            {
                firebaseParameters.Add(ToFirebaseParameter(parameter.Key, parameter.Value));
			}
			firebaseParameters.Add(ToFirebaseParameter("apps_flyer_id", AppsFlyerId));
			firebaseParameters.Add(ToFirebaseParameter("common_user_id", CommonUserId));
			// access_status has three values: premium users on a free trial get trial_full_access,
			// other premium users get full_access, and everyone else gets preview_access.
			firebaseParameters.Add(ToFirebaseParameter("access_status", PlayerProfile.isPremium ? (AccessManager.IsOnFreeTrial ? "trial_full_access" : "full_access") : "preview_access"));
			// Both branding parameters are empty strings for users who are not GuitarCode users.
			firebaseParameters.Add(ToFirebaseParameter("partner_branding_id", GuitarCodeManager.IsGuitarCodeUser ? GuitarCodeManager.GuitarCodeIssuer : String.Empty));
			firebaseParameters.Add(ToFirebaseParameter("partner_branding_code", GuitarCodeManager.IsGuitarCodeUser ? GuitarCodeManager.GuitarCodeCode : String.Empty));
			firebaseParameters.Add(ToFirebaseParameter("device_orientation", ScreenOrientationToString(UnityEngine.Screen.orientation)));
			// Experiments are sent as one JSON-like string, e.g. an experiment with Id x in group
			// b gives {"x":"b"}. Being a string, it is cut to its last 100 characters when longer.
			firebaseParameters.Add(ToFirebaseParameter("experiments", ExperimentsToString(Modules.Config.AppConfig.Experiments)));
			
			Firebase.Analytics.FirebaseAnalytics.LogEvent(name, firebaseParameters.ToArray());
		}

		/// <summary>
		/// Each supported purchase is logged twice with the same parameters, once as purchase and
		/// once under a type-specific name. A subscription whose period is neither monthly nor
		/// yearly produces only the generic event. Purchase types outside the three handled
		/// interfaces throw.
		/// </summary>
		public void LogPurchase(IPurchase purchase)
		{
			string eventName = "purchase";
			
            if (purchase is ISubscriptionPurchase)
            {
				var subscription = purchase as ISubscriptionPurchase;

				string eventNameMonthly = "purchase_monthly";
				string eventNameYearly = "purchase_yearly";

				// Values of types other than string, int, bool, float, double or long are sent as
				// their ToString text; the bool flags become 1 or 0.
				var parameters = new Dictionary<string, object> {
                    { "product_id", subscription.ProductId },
                    { "transaction_id", subscription.TransactionId },
                    { "purchase_date", subscription.PurchaseDate },
                    { "expiration_date", subscription.ExpirationDate },
                    { "proceeds", subscription.Proceeds },
                    { "is_renewal", subscription.IsRenewal },
                    { "is_trial", subscription.IsFreeTrial },
                    { "is_sandbox", subscription.IsSandbox }
                };

				LogEvent(eventName, parameters);
                if (subscription.Period == SubscriptionPeriod.Monthly)
                {
					LogEvent(eventNameMonthly, parameters);
				}
                else if (subscription.Period == SubscriptionPeriod.Yearly)
                {
					LogEvent(eventNameYearly, parameters);
				}
            }
			else if (purchase is IConsumablePurchase)
            {
				var consumable = purchase as IConsumablePurchase;
				
				string eventNameConsumable = "purchase_consumable";

				var parameters = new Dictionary<string, object> {
                    { "product_id", consumable.ProductId },
                    { "transaction_id", consumable.TransactionId },
                    { "purchase_date", consumable.PurchaseDate }
                };
				
				LogEvent(eventName, parameters);
				LogEvent(eventNameConsumable, parameters);
			}
			else if (purchase is INonConsumablePurchase)
            {
				var nonConsumable = purchase as INonConsumablePurchase;
				
				string eventNameNonConsumable = "purchase_non_consumable";

				var parameters = new Dictionary<string, object> {
                    { "product_id", nonConsumable.ProductId },
                    { "transaction_id", nonConsumable.TransactionId },
                    { "purchase_date", nonConsumable.PurchaseDate }
                };
				
				LogEvent(eventName, parameters);
				LogEvent(eventNameNonConsumable, parameters);
            }
            else
            {
				throw new Exception("Cannot log unsupported purchase.");
			}
		}

		/// <summary>
		/// The view event also passes through LogEvent, so it carries the same context parameters
		/// as other events.
		/// </summary>
		public void View(string name, string type)
		{
            Peldevio.Utility.Log.Message("View name: " + name + " type: " + type);
            Firebase.Analytics.FirebaseAnalytics.SetCurrentScreen(name, type);
            var eventName = "view";
			
            var parameters = new Dictionary<string, object> {
            	{ "view_name", name },
            	{ "view_type", type }
            };
			
			LogEvent(eventName, parameters);
		}
		
		/// <summary>
		/// Sends the value as its ToString text, which is not cut to the parameter length limit.
		/// </summary>
		public void Set(string name, object value)
		{
			Peldevio.Utility.Log.Message("FirebaseAnalytics.Set name: " + name + " value: " + value);
		    Firebase.Analytics.FirebaseAnalytics.SetUserProperty(name, value.ToString());
		}
		
        #region Utility
		
		/// <summary>
		/// Both landscape variants map to landscape and both portrait variants to portrait; any
		/// other value is reported as unknown.
		/// </summary>
		static string ScreenOrientationToString(UnityEngine.ScreenOrientation orientation)
        {
			switch (orientation)
            {
                case UnityEngine.ScreenOrientation.LandscapeLeft:
                case UnityEngine.ScreenOrientation.LandscapeRight:
					return "landscape";
                case UnityEngine.ScreenOrientation.Portrait:
                case UnityEngine.ScreenOrientation.PortraitUpsideDown:
					return "portrait";
            }
			return "unknown";
		}

		static string ExperimentsToString(IEnumerable<IExperiment> experiments)
        {
			return "{" + Peldevio.Utility.Extensions.Join(",", experiments, experiment => $"\"{experiment.Id}\":\"{experiment.Group}\"") + "}";
		}

		/// <summary>
		/// Compares the runtime type, so a boxed int matches int. The value must not be null, which
		/// ToFirebaseParameter rules out before calling.
		/// </summary>
		static bool IsOfType<T>(object value)
		{
			return typeof(T).IsAssignableFrom(value.GetType());
		}
		
		/// <summary>
		/// Checks run in a fixed order: null becomes an empty string, strings are length-limited,
		/// and bools become 1 or 0. Ints, floats, doubles and longs keep their numeric type, and
		/// anything else is sent as ToString text.
		/// </summary>
		static Parameter ToFirebaseParameter(string name, object value)
		{
            if (value == null)
            {
				return new Parameter(name, String.Empty);
			}
			
            if (IsOfType<string>(value))
            {
				return new Parameter(name, ToFirebaseParameterString((string)value));
			}
            if (IsOfType<int>(value))
            {
				return new Parameter(name, (int)value);
			}
            if (IsOfType<bool>(value))
            {
				return new Parameter(name, ((bool)value) ? 1 : 0); // https://firebase.google.com/docs/reference/cpp/classfirebase_1_1analytics_1_1_parameter#a61aa053eaa3b5a3f4e2a6fa019adc53e
			}
            if (IsOfType<float>(value))
            {
				return new Parameter(name, (float)value);
			}
            if (IsOfType<double>(value))
            {
				return new Parameter(name, (double)value);
			}
            if (IsOfType<long>(value))
            {
				return new Parameter(name, (long)value);
			}
			
			return new Parameter(name, value.ToString());
		}

		/// <summary>
		/// Strings shorter than 100 characters pass unchanged; longer ones keep only their tail.
		/// E.g. a 150-character string keeps characters 50 to 149, and one of exactly 100 is
		/// returned whole.
		/// </summary>
		static string ToFirebaseParameterString(string value)
		{
			if (value == null)
			{
				return String.Empty;
			}
			
			return value.Length < MaximumParameterValueLength ? value : value.Substring(value.Length - MaximumParameterValueLength);
		}

        #endregion
	}
}
