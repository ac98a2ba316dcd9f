/*
 * Sends analytics events to Mixpanel and adds a shared set of session properties to each one. The
 * constructor, OnUserModelChanged and View fill the properties dictionary, and every LogEvent call
 * refreshes its access, partner, orientation and experiment values. LogEvent then copies the
 * caller's parameters, adds the properties, title-cases every name and passes the result to
 * MixpanelLogEvent. LogPurchase turns a purchase into one or two LogEvent calls. The
 * MakeMixpanelValue overloads convert plain .NET values into the SDK's Value type, and each method
 * that calls the SDK is removed at compile time unless its conditional symbol is defined.
 */
using Peldevio.Config;
using Peldevio.Remoting.User;
using Peldevio.Utility;
using Peldevio.Utility.Collections;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

using mixpanel;

namespace Peldevio.Remoting.Analytics
{
    public class MixpanelAnalytics : BasicObject, IAnalyticsService, IUserModelListener
    {

        /// <summary>
        /// Properties added to every event LogEvent sends. Entries persist and are overwritten by
        /// key, so a view name recorded by View stays on all later events until the next View call.
        /// </summary>
        Dictionary<string, object> properties;

        /// <summary>
        /// LogEvent drops these event names without sending anything. The check uses the raw name,
        /// before title-casing.
        /// </summary>
        readonly HashSet<string> excluded = new HashSet<string>() {
            AnalyticsEvents.SONG_PLAY,
            AnalyticsEvents.POPUP_BUTTON_SELECT,
            AnalyticsEvents.POPUP_EVENT_COMPLETE,
            AnalyticsEvents.POPUP_EVENT_CANCEL,

            AnalyticsEvents.SELECT_TUNING_MODE,
            AnalyticsEvents.EVENT_TUNER_STARTED,

            AnalyticsEvents.INTRO_VIDEO_BEGIN,
            AnalyticsEvents.INTRO_VIDEO_END,
            AnalyticsEvents.INTRO_VIDEO_PASS,
            AnalyticsEvents.LAUNCH_SONGBOOK_FROM_HOME
        };

        public MixpanelAnalytics()
        {
            properties = new Dictionary<string, object>();

            // Set once here; unlike the per-event properties below, it is never refreshed.
            properties["App Id"] = Application.identifier;
        }

        /// <summary>
        /// Premium on a free trial gives "Trial Full Access", premium without a trial gives "Full
        /// Access", and anything else gives "Preview Access". It is read again for every logged
        /// event.
        /// </summary>
        private static string AccessStatus
        {
            get { return PlayerProfile.isPremium ? (AccessManager.IsOnFreeTrial ? "Trial Full Access" : "Full Access") : "Preview Access"; }
        }

        #region IUserModelListener
        /// <summary>
        /// Stores the registration flag and common user id for later events. Both user and its
        /// Identity must be non-null, because both are dereferenced.
        /// </summary>
        public void OnUserModelChanged(IUserModel user)
        {
            properties["Registered"] = user.Identity.IsRegistered;
            properties["Common User ID"] = user.Identity.CommonUserId;
        }
        #endregion

        #region IAnalyticsService
        public void LogEvent(string name, Dictionary<string, object> parameters)
        {
            if (!excluded.Contains(name))
            {
                // Copies the caller's dictionary so that adding the shared properties leaves it
                // unchanged. LogPurchase relies on this when it passes one dictionary to two
                // calls.
                parameters = parameters != null ? new Dictionary<string, object>(parameters) :
                    new Dictionary<string, object>();

                properties["Access Status"] = AccessStatus;
                // Users without a partner code get empty strings rather than missing keys.
                properties["Partner Branding Id"] = GuitarCodeManager.IsGuitarCodeUser ? GuitarCodeManager.GuitarCodeIssuer : string.Empty;
                properties["Partner Branding Code"] = GuitarCodeManager.IsGuitarCodeUser ? GuitarCodeManager.GuitarCodeCode : string.Empty;

                properties["Device Orientation"] = ScreenOrientationToString(Screen.orientation);

                properties["Experiments"] = ExperimentsToString(Modules.Config.AppConfig.Experiments);

                // Adds the shared properties to the copy through the collections extension; the
                // combined dictionary is what gets sent.
                parameters.Add(properties);

                // The name and every key are title-cased, e.g. "purchase_monthly" becomes
                // "Purchase Monthly" and "product_id" becomes "Product Id". Because
                // MixpanelLogEvent is conditional, this whole call, including both conversions, is
                // removed when ENABLE_MIXPANEL is not defined.
                MixpanelLogEvent(MixpanelCase(name), MixpanelCase(parameters));
            }
        }

        public void LogPurchase(Monetization.Internal.IPurchase purchase)
        {
            string logName = "purchase";

            // The type checks run in order, so a purchase implementing several of these interfaces
            // is logged by the first branch that matches. A null purchase matches none and reaches
            // the throw.
            if (purchase is Monetization.Internal.ISubscriptionPurchase)
            {
                var subscriptionPurchase = purchase as Monetization.Internal.ISubscriptionPurchase;

                // Only monthly and yearly periods get a second event; any other period is logged
                // under the generic name alone.
                string specificLogName = null;
                if (subscriptionPurchase.Period == Monetization.SubscriptionPeriod.Monthly)
                {
                    specificLogName = "purchase_monthly";
                } else if (subscriptionPurchase.Period == Monetization.SubscriptionPeriod.Yearly)
                {
                    specificLogName = "purchase_yearly";
                }

                var subscriptionParameters = new Dictionary<string, object>
                {
                    { "product_id", subscriptionPurchase.ProductId },
                    { "transaction_id", subscriptionPurchase.TransactionId},
                    { "purchase_date", subscriptionPurchase.PurchaseDate },
                    { "expiration_date", subscriptionPurchase.ExpirationDate },
                    { "proceeds", subscriptionPurchase.Proceeds },
                    { "is_renewal", subscriptionPurchase.IsRenewal },
                    { "is_trial", subscriptionPurchase.IsFreeTrial },
                    { "is_sandbox", subscriptionPurchase.IsSandbox }
                };

                // Both calls go through LogEvent, so the excluded set and the shared properties
                // apply to purchase events too.
                LogEvent(logName, subscriptionParameters);
                if (specificLogName != null)
                {
                    LogEvent(specificLogName, subscriptionParameters);
                }
            }
            else if (purchase is Monetization.Internal.IConsumablePurchase)
            {
                var consumablePurchase = purchase as Monetization.Internal.IConsumablePurchase;

                string specificLogName = "purchase_consumable";
                var consumableParameters = new Dictionary<string, object>
                {
                    { "product_id", consumablePurchase.ProductId },
                    { "transaction_id", consumablePurchase.TransactionId },
                    { "purchase_date", consumablePurchase.PurchaseDate },
                };

                LogEvent(logName, consumableParameters);
                LogEvent(specificLogName, consumableParameters);
            }
            else if (purchase is Monetization.Internal.INonConsumablePurchase)
            {
                var nonConsumablePurchase = purchase as Monetization.Internal.INonConsumablePurchase;

                string specificLogName = "purchase_non_consumable";
                var nonConsumableParameters = new Dictionary<string, object>
                {
                    { "product_id", nonConsumablePurchase.ProductId },
                    { "transaction_id", nonConsumablePurchase.TransactionId },
                    { "purchase_date", nonConsumablePurchase.PurchaseDate },
                };

                LogEvent(logName, nonConsumableParameters);
                LogEvent(specificLogName, nonConsumableParameters);
            }
            else
            {
                // Reached for null and for any purchase that is none of the three supported kinds.
                throw new Exception("Cannot log unsupported purchase.");
            }
        }

        /// <summary>
        /// Sends nothing itself; it only records the view so that its name and type travel with
        /// every later event.
        /// </summary>
        public void View(string name, string type)
        {
            properties["View Name"] = name;
            properties["View Type"] = type;
        }

        public void Set(string name, object value)
        {
            // no-op
        }
        #endregion

        /// <summary>
        /// Calls to these methods, including evaluation of their arguments, are removed at compile
        /// time unless ENABLE_MIXPANEL_PEOPLE is defined where they are called.
        /// </summary>
        [System.Diagnostics.Conditional("ENABLE_MIXPANEL_PEOPLE")]
        public void MixpanelTrackCharge(float amount)
        {
            Mixpanel.people.TrackCharge(amount);
        }

        [System.Diagnostics.Conditional("ENABLE_MIXPANEL_PEOPLE")]
        public void MixpanelSetSuperProperty(string name, object value)
        {
            // The value goes through the single-object converter, so an unsupported type is
            // registered as an empty Value.
            mixpanel.Mixpanel.Register(name, MakeMixpanelValue(value));
        }

        [System.Diagnostics.Conditional("ENABLE_MIXPANEL_PEOPLE")]
        public void MixpanelSetUserProperty(string name, object value)
        {
            mixpanel.Mixpanel.people.Set(name, MakeMixpanelValue(value));
        }

        [System.Diagnostics.Conditional("ENABLE_MIXPANEL")]
        public void MixpanelLogEvent(string eventName, Dictionary<string, object> parameters = null)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, object>();
            }
            mixpanel.Mixpanel.Track(eventName, MakeMixpanelValue(parameters));
        }

        [System.Diagnostics.Conditional("ENABLE_MIXPANEL_PEOPLE")]
        public void MixpanelSetUserProperties(Dictionary<string, object> parameters)
        {
            mixpanel.Mixpanel.people.Set(MakeMixpanelValue(parameters));
        }

        [System.Diagnostics.Conditional("ENABLE_MIXPANEL_PEOPLE")]
        public void MixpanelAddUserProperties(string name, object value)
        {
            mixpanel.Mixpanel.people.Increment(name, MakeMixpanelValue(value));
        }

        #region Helpers
        /// <summary>
        /// LandscapeLeft and LandscapeRight both become "Landscape", and the two portrait values
        /// become "Portrait". Any other value, such as AutoRotation, becomes "Unknown".
        /// </summary>
        static string ScreenOrientationToString(ScreenOrientation orientation)
        {
            switch (orientation)
            {
                case ScreenOrientation.LandscapeLeft:
                    return "Landscape";
                case ScreenOrientation.LandscapeRight:
                    return "Landscape";
                case ScreenOrientation.Portrait:
                    return "Portrait";
                case ScreenOrientation.PortraitUpsideDown:
                    return "Portrait";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Builds a JSON-like object string. For example, experiments with Id "a" in Group "x" and
        /// Id "b" in Group "y" give {"a":"x","b":"y"}.
        /// </summary>
        static string ExperimentsToString(IEnumerable<IExperiment> experiments)
        {
            return "{" + Peldevio.Utility.Extensions.Join<IExperiment>(",", experiments, (experiment) => string.Format("\"{0}\":\"{1}\"", experiment.Id, experiment.Group)) + "}";
        }

        /// <summary>
        /// Lowercases the name, turns underscores into spaces and title-cases it with a fixed en-US
        /// TextInfo, e.g. "purchase_non_consumable" becomes "Purchase Non Consumable". A null name
        /// throws.
        /// </summary>
        static string MixpanelCase(string name)
        {
            var cultureInfo = new CultureInfo("en-US", false);

            return cultureInfo.TextInfo.ToTitleCase(name.ToLower().Replace("_", " "));
        }

        /// <summary>
        /// Only keys are converted and values are copied unchanged. Keys that map to the same
        /// result, such as "is_trial" and "Is Trial", end up under one key, and the one enumerated
        /// last wins.
        /// </summary>
        static Dictionary<string, object> MixpanelCase(Dictionary<string, object> values)
        {
            var result = new Dictionary<string, object>();

            foreach (var pair in values)
            {
                result[MixpanelCase(pair.Key)] = pair.Value;
            }

            return result;
        }
        #endregion

        #region Mixpanel.org Helpers
        /// <summary>
        /// Matches the exact runtime type, so only string, int, bool, float, double and DateTime
        /// are kept. Null and every other type, including long, decimal and nested dictionaries,
        /// become an empty Value.
        /// </summary>
        static Value MakeMixpanelValue(object value)
        {
            if (value == null) {
                return new Value();

            } else if (value.GetType() == typeof(string)) {
                return new Value((string)value);

            } else if (value.GetType() == typeof(int)) {
                return new Value((int)value);

            } else if (value.GetType() == typeof(bool)) {
                return new Value((bool)value);

            } else if (value.GetType() == typeof(float)) {
                return new Value((float)value);

            } else if (value.GetType() == typeof(double)) {
                return new Value((double)value);

            } else if (value.GetType() == typeof(DateTime)) {
                // A DateTime is sent as its round-trip "O" string, which is ISO 8601 with
                // fractional seconds and kind information.
                return new Value(((DateTime)value).ToString("O"));
            }
            else {
                return new Value();
            }
        }

        /// <summary>
        /// Wraps one named value in a Value object. The value must be non-null because GetType is
        /// called on it, and an unsupported type returns a Value with no key set.
        /// </summary>
        static Value MakeMixpanelValue(string name, object value)
        {
            Value mixpanelValue = new Value();

            if (value.GetType() ==  typeof(string)) {
                mixpanelValue[name] = (string)value;

            } else if (value.GetType() == typeof(int)) {
                mixpanelValue[name] = (int)value;

            } else if (value.GetType() == typeof(bool)) {
                mixpanelValue[name] = (bool)value;

            } else if (value.GetType() == typeof(float)) {
                mixpanelValue[name] = (float)value;

            } else if (value.GetType() == typeof(double)) {
                mixpanelValue[name] = (double)value;
            }

            return mixpanelValue;
        }

        /// <summary>
        /// Converts each entry with the single-object overload, so nested dictionaries are not
        /// expanded. A null dictionary yields an empty Value.
        /// </summary>
        static Value MakeMixpanelValue(Dictionary<string, object> parameters)
        {
            Value mixpanelValue = new Value();

            if (parameters != null)
            {
                foreach (string key in parameters.Keys)
                {
                    mixpanelValue[key] = MakeMixpanelValue(parameters[key]);
                }
            }

            return mixpanelValue;
        }
        #endregion
    }
}
