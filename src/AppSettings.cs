/*
 * Holds the app's inspector-set configuration on one scene component and exposes it statically.
 * Instance() finds and caches that component, and the static properties and code lookups read
 * through the cached reference. Branding codes are resolved to subscription products by scanning
 * codeProducts in array order, either by the entered code or by the reference key each product
 * builds from its period and code. Store product identifiers, colours and the support address are
 * static values that need no scene object, while the fields under Header attributes are serialized
 * and set per scene.
 */
using System;
using System.Security;
using System.Security.Cryptography;

using UnityEngine;
using UnityEngine.Purchasing.Security;

using Extensions = Peldevio.Utility.Extensions;

public class AppSettings : MonoBehaviour {
	public const float smallChordSymbolSize = 70.0f;
	public const float largeChordSymbolSize = 100.0f;
	public const float rippleSymbolSize = 140.0f;

	public readonly string analyticsApiUrl = "https://analytics-server.example/api/analytics/logEvent";

	[Header("Product")]
	public string productName; 
	public string defaultSkin;

	[Header("iOS")]
	public string iOSVersion;
	public string iOSBundleId;
	public string iTunesId;

	[Header("Android")]
	public string androidVersion;
	public string androidBundleId;
	public AndroidLicenseKey androidLicenseKey;

	public ChordDetectionMethodController.Method defaultChordDetectionMethod; 

	/// <summary>
	/// Like the other static accessors, this goes through Instance(), so it fails if the component
	/// cannot be found; it reads the Android field.
	/// </summary>
	public static string bundleId {
		get { return Instance().androidBundleId; }
	}

	public static string version {
		get { return Instance().androidVersion; }
	}

	/// <summary>
	/// Prefixes the Android bundle id with a fixed market scheme string, so the result follows
	/// androidBundleId.
	/// </summary>
	public static string rateUrl {
		get { return "market://details?id=" + Instance().androidBundleId; }
	}

	public static string DefaultSkin {
		get { return Instance().defaultSkin; }
	}

	/// <summary>
	/// Keeps the license key as three serialized parts and rebuilds the bytes on every Value read;
	/// nothing is cached, so each read repeats the Base64 decode and the order parsing.
	/// </summary>
	[Serializable]
	public struct AndroidLicenseKey {
		[SerializeField]
		private string data;
		[SerializeField]
		private string order;
		[SerializeField]
		private int key;

		/// <summary>
		/// Hands the decoded data, the parsed order and the int key to the Unity IAP security
		/// helper; invalid Base64 or a non-numeric order entry throws at this read, not when the
		/// scene loads.
		/// </summary>
		public byte[] Value {
			get { return Obfuscator.DeObfuscate(Data, Order, Key); }
		}

		byte[] Data {
			get { return Convert.FromBase64String(data); }
		}

		int[] Order {
			get {
				// Each piece returned for the comma separator goes through int.Parse, which allows
				// surrounding spaces but throws FormatException on any non-integer piece.
				var order_list = Extensions.Split(order, ",");
				int[] ret = new int[order_list.Count];

				for (int i = 0; i < order_list.Count; i++) {
					ret[i] = int.Parse(order_list[i]);
				}

				return ret;
			}
		}

		int Key {
			get { return key; }
		}
	}


	/// <summary>
	/// The values are explicit and Unity stores enum fields by number, so renumbering changes what
	/// existing scenes load for registration.
	/// </summary>
	public enum RegistrationType {
		Free = 0, // dont have to register, but can if they want to.
		Forced = 1, // have to register to use the app, no skip allowed
		ForcedWithSkip = 2, // have to register to use the app, skip allowed
		FreeWithSkip = 3,
		Disabled = 4 // registration is never offered
	};

	/// <summary>
	/// Member names reach GetReferenceKey through ToString, so renaming one changes every reference
	/// key built from it.
	/// </summary>
	public enum SubscriptionPeriod {
		NONE, MONTHLY, YEARLY,
	}

	public RegistrationType registration;

	[Header("Content and data backend")]
	public string apiUrl;
	public string kiiUsername_;
	public string kiiPassword_;
	public string guitarDataBackendAppToken;
	public string guitarDataBackendUrl;
	/// <summary>
	/// The signed-in user's token, as UserManager keeps it.
	/// </summary>
	public static string guitarDataBackendUserToken => UserManager.userBackendToken;

	[Header("Content configuration")]
	public float freeTrialDays = 4f;
	public bool useSelfAssessment = true;
	public bool useChordLevels = true;
	public bool hasGuitarCodes = true;
	public bool isBackingGuitarEnabledByDefault = true;
	public int defaultMelodyInstrument = 2;
	public string baseUrlForBrandingGraphics = "http://www.branding-graphics.example/fourchords/brandingGraphics/";
	public string kiiFCNoHassleBucket = "NoHassleDevIdsIOS";
	public string kiiPremiumDataBucket = "PremiumData";
	public string kiiCodeBucket = "codes";
	public bool useGuitarDataBackend = true;


	[Header("Branding codes")]
	[Tooltip("Subscription products that can be bought with activated code")]
	public CodeProduct[] codeProducts;

	/// <summary>
	/// NONE is the zero value, so a default CodeProduct carries it, and GetCodeProductForCode never
	/// matches an entry of this type.
	/// </summary>
	public enum CodeType {
		NONE, EXACT, PREFIX
	}
	[Serializable]
	public struct CodeProduct {
		public string code;
		public CodeType codeType;
		public string productIdApple;
		public string productIdGoogle;
		public int freeTrialPeriod;
		public SubscriptionPeriod subscriptionPeriod;

		/// <summary>
		/// Joins the period's enum name and the code, e.g. YEARLY and SPRING give
		/// subs_YEARLY_SPRING; a default struct gives subs_NONE_ because a null code concatenates
		/// as empty. Entries with the same period and code share a key, and only the first is found
		/// by lookup.
		/// </summary>
		public string GetReferenceKey() {
			return "subs_" + subscriptionPeriod + "_" + code;
		}
	}

	[Header("Deprecated")]
	public string flurryIOSKey;
	public string flurryAndroidKey;

	/// <summary>
	/// The arrays here are mutable statics, so any code can change their shared contents.
	/// </summary>
	public struct Android {
		public const string m_oneMonthSubscription = "net.mellevel.fourchordsandroid.1monthsubscription201502";
		public const string m_oneYearSubscription = "net.mellevel.fourchordsandroid.1yearsubscription201502";

		public const string m_oneMonthSubscriptionDiscounted = "net.mellevel.fourchordsandroid.1monthsubscription2015may";
		public const string m_oneYearSubscriptionDiscounted = "net.mellevel.fourchordsandroid.1yearsubscription2015may";

		public const string m_oneMonthSubscriptionSolnetor = "net.mellevel.fourchordsandroidpro.1monthsubscription_solnetor"; 
		public const string m_oneYearSubscriptionSolnetor = "net.mellevel.fourchordsandroidpro.1yearsubscription_solnetor";

		public const string m_productIdMelnovelMonthly = "net.mellevel.fourchordsjustin.1monthautosubscription_nov2016";
		public const string m_productIdMelnovelYearly = "net.mellevel.fourchordsjustin.1yearautosubscription_nov2016";
		public const string m_productIdMelnovelMonthlyIncreased = "net.mellevel.fourchordsjustin.onemonthautosubscription.november2017";
		public const string m_productIdMelnovelYearlyIncreased = "net.mellevel.fourchordsjustin.oneyearautosubscription.november2017";

		public const string m_productIdYearlyPriceGroup3 = "net.mellevel.fourchordsandroid.1yearautosubscriptiontrial2017";

		public const string m_productIdUkeokeMonthly = "net.mellevel.ukeoke.1month.dec2015";
		public const string productIdUkeokeYearly = "net.mellevel.ukeoke.1year.dec2015";

		public const string m_productIdUkeokeMonthlyNew = "net.mellevel.ukeoke.1monthsubscription2017";
		public const string productIdUkeokeYearlyNew = "net.mellevel.ukeoke.1yearsubscription2017";


		public static string m_productIdBrinotiaMonthly = "net.mellevel.kalatuner.1monthautosubscription";
		public static string m_productIdBrinotiaYearly = "net.mellevel.kalatuner.1yearautosubscription";

		/// <summary>
		/// The members listed are constants, so their order relative to this array does not matter.
		/// </summary>
		public static string[] skus = new string[] {
			m_oneMonthSubscription,
			m_oneYearSubscription,

			m_oneMonthSubscriptionDiscounted,
			m_oneYearSubscriptionDiscounted,

			m_oneMonthSubscriptionSolnetor,
			m_oneYearSubscriptionSolnetor,
		};
	}

	public struct iOS {
		public static string productIdMonthly = "net.mellevel.fourchordspro.1monthautosubscription_sep2014";
		public static string productIdYearly = "net.mellevel.fourchordspro.1yearautosubscription_sep2014";

		public static string productIdMonthlyPriceGroup1 = "net.mellevel.fourchordspro.1monthautosubscription2016m1";
		public static string productIdYearlyPriceGroup1 = "net.mellevel.fourchordspro.1yearautosubscription2016m1";

		public static string productIdMonthlyPriceGroup2 = "net.mellevel.fourchordspro.1monthautosubscription2016m2";
		public static string productIdYearlyPriceGroup2 = "net.mellevel.fourchordspro.1yearautosubscription2016m2";

		public static string productIdYearlyPriceGroup3 = "net.mellevel.fourchordspro.1yearautosubscriptiontrial2017";

		public static string productIdMonthlyDiscounted = "net.mellevel.fourchordspro.1monthautosubscription_may2015";
		public static string productIdYearlyDiscounted = "net.mellevel.fourchordspro.1yearautosubscription_may2015";

		public static string productIdMonthlySolnetor = "net.mellevel.fourchordspro.1monthautosubscription_solnetor";
		public static string productIdYearlySolnetor = "net.mellevel.fourchordspro.1yearautosubscription_solnetor";

		public static string legacyProductIdWeekly = "net.mellevel.fourchordspro.7daysautosubscription";
		public static string legacyProductIdHalfYearly = "net.mellevel.fourchordspro.6monthsautosubscription";

		public static string legacyProductIdMonthlyOld = "net.mellevel.fourchordspro.1monthautosubscription";
		public static string legacyProductIdYearlyOld = "net.mellevel.fourchordspro.1yearautosubscription";

		public static string legacyProductIdMonthlyWithFreeTrial = "net.mellevel.fourchordspro.1monthautosubscriptionwithpretrial";

		public static string legacyProductIdHalfYearlyRaised = "net.mellevel.fourchordspro.6monthsautosubscription_raised";
		public static string legacyProductIdMonthlyRaised = "net.mellevel.fourchordspro.1monthautosubscription_raised";
		public static string legacyProductIdYearlyRaised = "net.mellevel.fourchordspro.1yearautosubscription_raised";

		public static string productIdMelnovelMonthly = "net.mellevel.fourchordsjustin.1monthautosubscription_nov2016";
		public static string productIdMelnovelYearly = "net.mellevel.fourchordsjustin.1yearautosubscription_nov2016";
		public static string productIdMelnovelMonthlyIncreased = "net.mellevel.fourchordsjustin.onemonthautosubscription.november2017";
		public static string productIdMelnovelYearlyIncreased = "net.mellevel.fourchordsjustin.oneyearautosubscription.november2017";

		public static string productIdUkeokeMonthly = "net.mellevel.fourchordspro.ukeoke.1monthautosubscription_nohassle_sep2014";
		public static string productIdUkeokeYearly = "net.mellevel.fourchordspro.ukeoke.1yearautosubscription_nohassle_sep2014";

		public static string productIdUkeokeMonthlyRaised = "net.mellevel.fourchordspro.ukeoke.1monthautosubscription2017";
		public static string productIdUkeokeYearlyRaised = "net.mellevel.fourchordspro.ukeoke.1yearautosubscription2017";

		public static string productIdPianokeMonthly = "net.mellevel.pianoke.1monthautosubscription";
		public static string productIdPianokeYearly = "net.mellevel.pianoke.1yearautosubscription";

		public static string productIdBrinotiaMonthly = "net.mellevel.kalatuner.1monthautosubscription";
		public static string productIdBrinotiaYearly = "net.mellevel.kalatuner.1yearautosubscription";

		public static string legacyProductIdUkeokeMonthly1 = "net.mellevel.fourchordspro.ukeoke.1monthautosubscription";
		public static string legacyProductIdUkeokeYearly1 = "net.mellevel.fourchordspro.ukeoke.1yearautosubscription";

		public static string legacyProductIdUkeokeMonthly2 = "net.mellevel.fourchordspro.ukeoke.1monthautosubscriptionwithpretrial";
		public static string legacyProductIdUkeokeMonthly3 = "net.mellevel.fourchordspro.ukeoke.1monthautosubscriptionwithpretrial_baseline_sep2014";
		public static string legacyProductIdUkeokeYearly2 = "net.mellevel.fourchordspro.ukeoke.1yearautosubscription_baseline_sep2014";

		public static string legacyProductIdUkeokeMonthly4 = "net.mellevel.fourchordspro.ukeoke.1monthautosubscriptionwithnewtrial_sep2014";
		public static string legacyProductIdUkeokeYearly3 = "net.mellevel.fourchordspro.ukeoke.1yearautosubscriptionwithnewtrial_sep2014";

		/// <summary>
		/// Static initializers run in textual order, so this array must stay below the fields it
		/// lists or it would capture null entries.
		/// </summary>
		public static string[] skus = new string[] {
			productIdMonthly,
			productIdYearly,

			productIdMonthlyDiscounted,
			productIdYearlyDiscounted,
		};

		/// <summary>
		/// One entry is a literal with no named field, so it can only be changed here.
		/// </summary>
		public static string[] oldSkus = new string[] {
			legacyProductIdWeekly, 
			legacyProductIdMonthlyOld, 
			legacyProductIdHalfYearly, 
			legacyProductIdYearlyOld,
			legacyProductIdMonthlyWithFreeTrial,
			"net.mellevel.fourchordspro.7daysautosubscription_raised",
			legacyProductIdMonthlyRaised,
			legacyProductIdHalfYearlyRaised,
			legacyProductIdYearlyRaised,
		};
	}

	public static Color colorLyricBase = Color.white;
	/// <summary>
	/// Channels are written as 0 to 255 and divided by 255 because Color takes floats from 0 to 1;
	/// alpha defaults to 1.
	/// </summary>
	public static Color colorLyricSung = new Color(39.0f / 255.0f, 243.0f / 255.0f, 252.0f / 255.0f);

	public static Color optimizedOpaqueListBackgroundColor = new Color(6.0f / 255.0f, 80.0f / 255.0f, 88.0f / 255.0f);
	public static Color optimizedOpaqueListElementColor = new Color(0.0f / 255.0f, 39.0f / 255.0f, 44.0f / 255.0f);

	public static string supportEmail = "info@support.example";

	/// <summary>
	/// Filled by Instance(); Unity's null comparison also reports a destroyed component as null,
	/// which makes the next Instance() call look it up again.
	/// </summary>
	static AppSettings _instance;

	/// <summary>
	/// Private so other code cannot construct the component with new; Unity still creates it when
	/// it is added to a GameObject.
	/// </summary>
	private AppSettings() { }

	void Awake() {
		// Fills the cache when the component wakes, which the two lookup methods below rely on
		// because they read _instance directly instead of calling Instance(). The settings of the
		// scene loaded last take it over, so what is set on them outlives the scene they replace.
		_instance = this;
	}

	public static AppSettings Instance() {
		if (_instance == null) {
			// Looks the object up by its path under the root Managers object, using the class
			// name; GameObject.Find skips inactive objects, and if nothing is found obj is null
			// and GetComponent throws.
			GameObject obj = GameObject.Find("/Managers/" + typeof(AppSettings).Name);
			_instance = obj.GetComponent<AppSettings>();
		}

		return _instance;
	}

	/// <summary>
	/// Returns the first entry in array order that matches: EXACT needs equal strings, PREFIX needs
	/// the code to start with the entry's code. E.g. with EXACT ABC listed before PREFIX AB, ABC
	/// matches the first and ABX the second. With no match the result is a default struct with null
	/// ids and NONE values. An empty PREFIX code matches every input, and a null code throws when a
	/// PREFIX entry is reached.
	/// </summary>
	public static CodeProduct GetCodeProductForCode(string code) {
		var ret = new CodeProduct();

		for (int i = 0; i < _instance.codeProducts.Length; ++i) {
			if (_instance.codeProducts[i].codeType == CodeType.EXACT) {
				if (_instance.codeProducts[i].code == code) {
					ret = _instance.codeProducts[i];
					break;
				}
			}
			else if (_instance.codeProducts[i].codeType == CodeType.PREFIX) {
				if (code.StartsWith(_instance.codeProducts[i].code)) {
					ret = _instance.codeProducts[i];
					break;
				}
			}
		}

		return ret;
	}

	/// <summary>
	/// Same first-match scan keyed on GetReferenceKey, so codeType plays no part here; with no
	/// match the default struct is returned.
	/// </summary>
	public static CodeProduct GetCodeProductForReferenceKey(string key) {
		var ret = new CodeProduct();

		for (int i = 0; i < _instance.codeProducts.Length; ++i) {
			if (_instance.codeProducts[i].GetReferenceKey() == key) {
				ret = _instance.codeProducts[i];
				break;
			}
		}

		return ret;
	}
}
