/*
 * Drives the welcome overlay. It presents the intro view at start and on every return to the
 * foreground, then loads offer details from a PlayerPrefs JSON cache or, when there is none,
 * starts caching them once purchasing is online. It waits about ten seconds for the remote
 * monetization config, then either dismisses the view or fades its content in while picking a
 * variant prefab by test group. The chosen screen calls back here to open purchasing, buy or
 * dismiss, and reads offer details through GetConfigs. A PlayerPrefs timestamp spaces shown
 * screens at least an hour apart.
 */
using UnityEngine;
using UnityEngine.UI;

using Peldevio;
using Peldevio.Monetization;

using Modules.Config;

using System.Collections;
using System;
using DG.Tweening;

public class IntroModel : BasicBehaviour
{
	[SerializeField]
    private IntroView view;

	[SerializeField]
	private PresentNavigationController navController;

	[SerializeField]
	private RectTransform IntroContentRect;

    [SerializeField]
    private GameObject popupWithTrialReminder;
    [SerializeField]
    private GameObject popupWithoutPurchaseInfo;
    [SerializeField]
    private GameObject popupWithPurchaseInfo;

    [SerializeField]
    private PurchaseScreenController purchaseScreenController;

	/// <summary>
	/// PlayerPrefs key that holds the JSON-serialized IntroScreenConfig written by CacheConfigs.
	/// </summary>
	private const string introConfigKey = "introScreenConfig";
	/// <summary>
	/// PlayerPrefs key that holds DateTime.Now as a string, written when a screen last accepted
	/// initialization.
	/// </summary>
	private const string introScreenTimeStamp = "introScreenTimeStamp";

	/// <summary>
	/// Instance of the chosen prefab; while it is non-null, ChooseIntroScreen never builds another.
	/// </summary>
	private GameObject introScreenInstance;
	private IIntroScreen introScreen; 
	private IntroScreenConfig cachedConfigs;

	private string introJson;

    /// <summary>
    /// Minimum gap of one hour between shown intro screens.
    /// </summary>
    private readonly TimeSpan introFrequency = new TimeSpan(1, 0, 0);
	/// <summary>
	/// Seconds LoadConfigs waits for a remote-sourced monetization config, counted by summing each
	/// frame's deltaTime.
	/// </summary>
	private const float timeoutThreshold = 10;
	private const float transitionTime = 1f;
	private const float opaque = 1f;
	private const float transparent = 0f;

    private IEnumerator waitCoroutine;

	/// <summary>
	/// Test groups ChooseIntroScreen switches on: control dismisses, A shows the trial reminder,
	/// and B and C end any running trial and show offer screens without and with purchase info.
	/// </summary>
	public enum IntroScreenVariant
    {
        controlGroup,
        variantA,
        variantB,
        variantC
    }

    /// <summary>
    /// Serializable so JsonUtility can round-trip it through PlayerPrefs. All fields are strings,
    /// so TestGroup holds the enum name and Monthly holds a formatted price with its currency.
    /// </summary>
    [Serializable]
	public class IntroScreenConfig
	{
		[SerializeField]
		private string testGroup;
		[SerializeField]
		private string campaignPurchase;
		[SerializeField]
		private string price;
		[SerializeField]
		private string monthly;
		public string TestGroup
		{
			get
			{
				return testGroup;
			}

			set
			{
				testGroup = value;
			}
		}

		public string CampaignPurchase
		{
			get
			{
				return campaignPurchase;
			}

			set
			{
				campaignPurchase = value;
			}
		}

		public string Price
		{
			get
			{
				return price;
			}

			set
			{
				price = value;
			}
		}

		public string Monthly
		{
			get
			{
				return monthly;
			}

			set
			{
				monthly = value;
			}
		}
	}

	private void Start()
	{
        // Shows the view at once so it covers the app before the configs arrive.
        navController.PresentViewImmediate(view);
		Debug.Log("IntroModel:Start() MonetizationOption.Source: " + AppConfig.MonetizationOption.Source);
        waitCoroutine = LoadConfigs();
        StartCoroutine(waitCoroutine);
	}

    /// <summary>
    /// Repeats the start sequence on each return to the foreground, so the one-hour check is
    /// evaluated again.
    /// </summary>
    protected override void OnEnterForeground()
    {
        string lastTime = System.DateTime.Now.ToString();
        navController.PresentViewImmediate(view);
        waitCoroutine = LoadConfigs();
        StartCoroutine(waitCoroutine);

    }

    private IEnumerator LoadConfigs()
	{
		Debug.Log("IntroModel: Load Configs");
        // Cleared first, so when there is no cache, a value appears only after CacheConfigs
        // finishes.
        cachedConfigs = null;
		float timeout = 0;
		if (PlayerPrefs.HasKey(introConfigKey))
		{	
			Debug.Log("IntroModel: Cache found, loading configs");
			introJson = PlayerPrefs.GetString(introConfigKey);
			Debug.Log(introJson);
			cachedConfigs = JsonUtility.FromJson<IntroScreenConfig>(introJson);
			Debug.Log(cachedConfigs.Price);
		}
		else
		{
			Debug.Log("IntroModel: No cached configs");
                // Runs alongside this coroutine and polls until purchasing is online, so
                // cachedConfigs may still be null when the wait below ends.
                StartCoroutine(CacheConfigs());
        }

		// Exits once the config source is remote or the summed time passes 10; at 60 fps that is
		// roughly 600 frames.
		while (AppConfig.MonetizationOption.Source != Peldevio.Config.OptionSource.Remote && timeout <= timeoutThreshold)
		{
			timeout += Time.deltaTime;
			yield return null;
		}
		Debug.Log("IntroModel:LoadConfigs() testGroup: " + AppConfig.MonetizationOption.IntroScreenConfig.TestGroup + ", productId: " + AppConfig.MonetizationOption.IntroScreenConfig.CampaignPurchase);

        // Premium users not on a trial never see the intro. A timeout dismisses only when no
        // cached config exists; with a cache, a screen is still chosen from the current test
        // group.
        if ((PlayerProfile.isPremium == true && AccessManager.IsOnFreeTrial == false) || (timeout > timeoutThreshold && cachedConfigs == null))
		{
			Debug.Log("IntroModel: Timeout");
			DismissImmediately();
		}
		else
		{
			// animate the alpha
			Tween alphaTween = DOTween.To(() => view.ContentAlpha, (x) => view.ContentAlpha = x, 1, 1);
            ChooseIntroScreen();

			alphaTween.Play(); // blind spot while chose intro screen
		}
	}

	/// <summary>
	/// Builds at most one intro screen and records when one was shown; if no instance exists
	/// afterwards, the view is dismissed at once.
	/// </summary>
	private void ChooseIntroScreen()
	{
        bool showedPopup = false;

		// The fallback is one day ago, so the first launch always passes the one-hour check.
		string fallback = DateTime.Now.Add(new TimeSpan(-1, 0, 0, 0)).ToString();
		DateTime lastTime = System.DateTime.Parse(PlayerPrefs.GetString(introScreenTimeStamp, fallback));
		Debug.Log("IntroScreen was last time shown: " + lastTime + " comparing it against the threshold next.");
        // Example: last shown at 10:00, so now at 10:59 gives no screen, while at 11:01 Compare
        // returns a positive value and a variant is picked.
        if (DateTime.Compare(DateTime.Now, lastTime.Add(introFrequency)) > 0 && introScreenInstance == null)
        {
			Debug.Log("IntroModel:ChooseIntroScreen()");

			GameObject screenPrefab = null;
            
			switch (AppConfig.MonetizationOption.IntroScreenConfig.TestGroup)
			{
                // The control group gets no prefab and an animated dismissal; because no instance
                // exists, the immediate dismissal below also runs.
                case IntroScreenVariant.controlGroup:
					screenPrefab = null;
                    UserDismissed();
                    break;

				case IntroScreenVariant.variantA:
					screenPrefab = popupWithTrialReminder;
                    break;

				case IntroScreenVariant.variantB:
					screenPrefab = popupWithoutPurchaseInfo;
                        // Variants B and C mark the free trial as used, end a running trial by
                        // setting its end to now, and mark the trial-end popup as seen.
                        AccessManager.HasUsedFreeTrial = true;
                        if (AccessManager.IsOnFreeTrial == true)
                        {
                            Debug.Log("Removing free trial");
                            AccessManager.PremiumEnd = DateTime.Now;
                            AccessManager.IsOnFreeTrial = false;
                        }
                        TrialEndPopup.MarkTrialPopupSeen();
                    break;

				case IntroScreenVariant.variantC:
					screenPrefab = popupWithPurchaseInfo;
                        AccessManager.HasUsedFreeTrial = true;
                        if (AccessManager.IsOnFreeTrial == true)
                        {
                            Debug.Log("Removing free trial");
                            AccessManager.PremiumEnd = DateTime.Now;
                            AccessManager.IsOnFreeTrial = false;
                        }
                        TrialEndPopup.MarkTrialPopupSeen();
                    break;
			}
            
			// from the prefab create the IntroScreen, set its position and initialize it
            if (screenPrefab != null && introScreenInstance == null)
            {
				Debug.Log("IntroModel:Starting Initialization");
				introScreenInstance = Instantiate(screenPrefab);
                introScreenInstance.transform.SetParent(IntroContentRect, false);
                introScreen = introScreenInstance.GetComponent<IIntroScreen>();
                if (introScreen != null)
                {
                    // Initialize returns true only for the first model given to that screen
                    // instance.
                    showedPopup = introScreen.Initialize(this);
                }
			}

            if (showedPopup == true)
            {
                // The stamp is written only when the screen accepted the model, so a failed build
                // does not start the one-hour wait.
                PlayerPrefs.SetString(introScreenTimeStamp, System.DateTime.Now.ToString());
            }
        }

        // just make sure that we have SOMETHING to show, else just don't show the screen at all
		Debug.Log("IntroModel: Instantiate IntroScreen. Was this a great success: " + showedPopup);
        if (introScreenInstance == null)
		{
			DismissImmediately();
		}
	}

	/**********************************
	 *  Intro-Callbacks               *
	 * 			           	       *
	 * ********************************/
	public void OpenPurchaseScreen(PurchaseWindowContext context)
	{
		// Called by intro screens; the intro view is dismissed with animation right after
		// purchasing opens.
		purchaseScreenController.Open(context, true);
		UserDismissed();
	}

	public void Purchase(string storeId, PurchaseWindowContext context)
    {
        PurchasingManager.Purchase(storeId);
    }

	public void UserDismissed()
	{
		navController.DismissViewAnimated(view);
	}

	public void DismissImmediately()
	{
		navController.DismissViewImmediate(view);
	}

	public void DestroyContent()
	{
		// Destroy takes effect at the end of the frame, so stepping by index over childCount still
		// reaches every child.
		for (int i = 0; i < IntroContentRect.childCount; i++)
		{
			Destroy(IntroContentRect.GetChild(i).gameObject);
		}
	}

	/**********************************
	 *  Cached Setup                  *
	 * 			           	       *
	 * ********************************/

	public IntroScreenConfig GetConfigs()
    {
		// Null until the cache is read or CacheConfigs finishes; offer screens poll this every
		// frame.
		return cachedConfigs;
    }

	/// <summary>
	/// Waits each frame for purchasing to be online, then stores the campaign product's price data.
	/// If the product id is unknown, nothing is cached and cachedConfigs stays null.
	/// </summary>
	private IEnumerator CacheConfigs()
	{
		while (PurchasingManager.Instance.CurrentState != PurchasingState.Online)
		{
			yield return null;
		}

        Debug.Log("IntroModel: Got the info let's cache");

		IProduct product = PurchasingManager.ProductForId(AppConfig.MonetizationOption.IntroScreenConfig.CampaignPurchase);

		if (product != null)
		{
			Debug.Log("IntroModel: Product was also valid we can proceed: price: " + product.PriceString + " currency: " + product.Currency);
        
            IntroScreenConfig configs = new IntroScreenConfig();

			// Stores the enum name, because the JSON field is a string.
			configs.TestGroup = AppConfig.MonetizationOption.IntroScreenConfig.TestGroup.ToString();
			configs.CampaignPurchase = AppConfig.MonetizationOption.IntroScreenConfig.CampaignPurchase;
			configs.Price = product.PriceString;
			// The product price divided by twelve with two decimals, followed by the currency
			// code; for example, 29.99 with USD gives 2.50USD.
			configs.Monthly = ((float)product.Price/12).ToString("0.00") + product.Currency;
        
			string json = JsonUtility.ToJson(configs);
			Debug.Log(json);
			PlayerPrefs.SetString(introConfigKey, json);
			cachedConfigs = configs;
		}
	}
}
