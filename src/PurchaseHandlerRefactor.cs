/*
 * Drives in-app subscription purchases through Unity IAP. It registers code-product and fixed
 * subscriptions with the store, fills each price group's localized prices once the store answers,
 * starts purchases and Apple restores, and finishes each purchase by validating the receipt,
 * granting premium and logging analytics. Start triggers InitializePurchasing, which hands this
 * instance to UnityPurchasing.Initialize. The store then calls back into OnInitialized,
 * ProcessPurchase and OnPurchaseFailed, so buying works only after OnInitialized has stored the
 * static controller. The user's price group is an index kept in PlayerPrefs and overridden by
 * code-issuer rules; it decides which store product a generic monthly or yearly request buys.
 */
#define ENABLE_MIXPANEL
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using DG.Tweening;
using Peldevio.Remoting;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityEngine.Purchasing.Security;
using Debug = UnityEngine.Debug;
/// <summary>
/// Implements IStoreListener, so the instance passed to UnityPurchasing.Initialize receives every
/// store callback. The controller and extension provider are static, so a second instance whose
/// Start runs after initialization skips setup and never becomes the listener.
/// </summary>
public class PurchaseHandlerRefactor : MonoBehaviour, IStoreListener
{
  /// <summary>
  /// PlayerPrefs key holding the current price group as an int index into PriceGroups; the stored
  /// value must stay between 0 and 4.
  /// </summary>
  private static string PlayerPrefsKeyPriceGroup = "price_group";
  /// <summary>
  /// Set true by RestorePurchases and false by BuyProduct and BuyCodeProduct. HandleReceipt reads
  /// it to skip stale restored subscriptions, and the legacy handler sends it with its analytics.
  /// </summary>
  public static bool PreviousPurchaseWasRestore = false;

  /// <summary>
  /// Lazily built cache behind PriceGroups, filled once from the instance's purchase id fields as
  /// they are at first access.
  /// </summary>
  private PriceGroup[] priceGroups;

  /// <summary>
  /// Realtime second of the last buy click, or a value moved back by the PreviousPurchaseWasRenewal
  /// setter. Starting at minus the window makes the renewal check true from the first moment after
  /// startup.
  /// </summary>
  private static float lastPurchaseClickTime = -PurchaseClickDuration;

  /// <summary>
  /// Set only by OnInitialized; IsInitialized requires both this and the extension provider to be
  /// non-null.
  /// </summary>
  private static IStoreController m_StoreController;          // The Unity Purchasing system.
  private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.
  private static IAppleConfiguration m_AppleConfig;

  /// <summary>
  /// Buttons switched to interactable in OnInitialized, once purchases are possible.
  /// </summary>
  public Button[] enableWhenInitialized;
  
  /// <summary>
  /// Invoked after an Apple restore finishes, whether it succeeded or not; other platforms never
  /// invoke it.
  /// </summary>
  public RestoreComplete onRestoreComplete;
  /// <summary>
  /// Invoked at the end of ProcessPurchase unless receipt validation failed, so it also fires after
  /// an unrecognized product has only been logged.
  /// </summary>
  public PurchaseSucceededCallback purchaseSucceededCallback;
  /// <summary>
  /// Invoked by OnPurchaseFailed, by failed receipt validation, by BuyCodeProduct with an unknown
  /// product, and by the legacy handler's failure paths.
  /// </summary>
  public PurchaseFailedCallback purchaseFailedCallback;

  /// <summary>
  /// IndexOf casts these values straight to array indexes, so their order must match the
  /// PriceGroups array: Normal 0, Discounted 1, Testing3 2, Solnetor 3, Increased 4.
  /// </summary>
  public enum PriceGroupId
  {
    Normal,
    Discounted,
    Testing3,
    Solnetor,
    Increased,
  }

  /// <summary>
  /// One price tier with its monthly and yearly product. The Testing 3 tier has no monthly product,
  /// so its monthly field stays null.
  /// </summary>
  public class PriceGroup
  {
    public string name;
    public Product monthly;
    public Product yearly;

    /// <summary>
    /// purchaseId is the id registered with the store builder and passed to BuyProductID. Price and
    /// proceeds are fixed here, while the localized strings are filled from store metadata in
    /// OnInitialized and stay null until then.
    /// </summary>
    public class Product
    {
      public string purchaseId;
      public string productId;
      public string localizedPrice;
      public string localizedPricePerMonth;
      public float price;
      public float proceeds;
    }
  }

  /// <summary>
  /// Used only by the legacy song path, to look up songs by Apple product id and refresh the
  /// songbook.
  /// </summary>
  public OnlineSongCatalog catalog;
  /// <summary>
  /// Outcome flags set by ProcessPurchase, OnPurchaseFailed and the legacy handler. The buy methods
  /// leave them unchanged, so they reflect the last finished transaction.
  /// </summary>
  public bool m_purchaseCompleted;
  public bool m_purchaseFailed;
  
  /// <summary>
  /// The generic monthly and yearly ids serve twice: as the Normal group's purchase ids, and as the
  /// keys BuyProduct and LocalizedPriceForProduct accept to mean the current group's monthly or
  /// yearly product.
  /// </summary>
  [SerializeField] public string m_oneMonthSubscription = "subs_1_month";
  public string m_oneYearSubscription = "subs_1_year";
  
  public string m_oneMonthDiscountedSubscription = "subs_1_month_discounted";
  public string m_oneYearDiscountedSubscription = "subs_1_year_discounted";

  public string m_oneMonthSubscriptionPriceGroup1 = "subs_1_month_price_group_1";
  public string m_oneYearSubscriptionPriceGroup1 = "subs_1_year_price_group_1";
  public string m_oneMonthSubscriptionPriceGroup2 = "subs_1_month_price_group_2";
  public string m_oneYearSubscriptionPriceGroup2 = "subs_1_year_price_group_2";
  public string m_oneYearSubscriptionPriceGroup3 = "subs_1_year_price_group_3";
  
  public string m_oneMonthSolnetorSubscription = "subs_1_month_solnetor";
  public string m_oneYearSolnetorSubscription = "subs_1_year_solnetor";
  
  public string m_oneMonthIncreasedSubscription = "subs_1_month_increased";
  public string m_oneYearIncreasedSubscription = "subs_1_year_increased";
  
  public string m_lowerPriceOneMonth = "subs_1_month_lower";
  public string m_lowerPriceOneYear = "subs_1_year_lower";

  // whole songbook codes
  public string m_legacyOneWeek = "subs_1_week";
  public string m_legacyHalfYearly = "subs_6_months";
  public string m_legacyOneMonthOld = "subs_1_month_old";
  public string m_legacyOneYearlyOld = "subs_1_year_old";
  public string m_legacyOneMonthlyWithFreeTrial = "subs_1_month_withtrial";
  public string m_legacyHalfYearlyRaised = "subs_6_months_raised";
  public string m_legacyOneMonthRaised = "subs_1_month_raised";
  public string m_legacyOneYearRaised = "subs_1_year_raised";
  public string m_legacyOneMonthOld2 = "subs_1_month_old_2";
  public string m_legacyOneYearOld2 = "subs_1_year_old_2";
  public string m_legacyOneMonthOld3 = "subs_1_month_old_3";
  public string m_legacyOneYearOld3 = "subs_1_year_old_3";
  public string m_legacyOneMonthOld4 = "subs_1_month_old_4";
  
  /// <summary>
  /// OnInitialized overwrites these with the store's localized price string for the matching
  /// product; until then they hold the text set here or in the inspector.
  /// </summary>
  public string m_localizedPriceForMonthly = "pay monthly";
  public string m_localizedPriceForYearly = "pay yearly";
  
  public string m_localizedPriceForMonthlyDiscounted = "pay monthly";
  public string m_localizedPriceForYearlyDiscounted = "pay yearly";

  public string m_localizedPriceForMonthlySolnetor = "pay monthly";
  public string m_localizedPriceForYearlySolnetor = "pay yearly";
  
  public string m_localizedPriceForMonthlyIncreased = "pay monthly";
  public string m_localizedPriceForYearlyIncreased = "pay yearly";

  // Validation
  private CrossPlatformValidator validator;

  // Code products
  private Dictionary<string, string> productToCodeProduct;
  /// <summary>
  /// Keyed by code-product reference key, with each value null until OnInitialized finds a store
  /// product with that id. Keys are added with Dictionary.Add, so two code products sharing a
  /// reference key make InitializePurchasing throw.
  /// </summary>
  public Dictionary<string, Product> codeProducts = new Dictionary<string, Product>();

  /// <summary>
  /// Built on first read, so changing the purchase id fields after that does not affect the groups.
  /// Each proceeds value is the price minus 30 percent, e.g. 35.00 − 10.5 = 24.5.
  /// </summary>
  private PriceGroup[] PriceGroups {
    get {
      if (priceGroups == null) {
        priceGroups = new PriceGroup[] {
          new PriceGroup () {
            name = "Normal",
            monthly = new PriceGroup.Product () {
              purchaseId = m_oneMonthSubscription,
              productId = "net.mellevel.fourchordsjustin.1monthautosubscription_nov2016",
              price = 5.00f,
              proceeds = 5.00f - 1.5f,
            },
            yearly = new PriceGroup.Product () {
              purchaseId = m_oneYearSubscription,
              productId = "net.mellevel.fourchordsjustin.1yearautosubscription_nov2016",
              price = 35.00f,
              proceeds = 35.00f - 10.5f,
              
            }
          },
          new PriceGroup () {
            name = "Discounted",
            monthly = new PriceGroup.Product () {
              purchaseId = m_oneMonthDiscountedSubscription,
              productId = "net.mellevel.fourchordsandroid.1monthsubscription2015may",
              price = 3.00f,
              proceeds = 3.00f - 0.9f,
            },
            yearly = new PriceGroup.Product () {
              purchaseId = m_oneYearDiscountedSubscription,
              productId = "net.mellevel.fourchordsandroid.1yearsubscription2015may",
              price = 18.00f,
              proceeds = 18.00f - 5.4f,
            }
          },
          new PriceGroup () {
            name = "Testing 3",
            yearly = new PriceGroup.Product () {
              purchaseId = m_oneYearSubscriptionPriceGroup3,
              productId = AppSettings.iOS.productIdYearlyPriceGroup3,
              price = 120.00f,
              proceeds = 120.00f - 36.00f,
            }
          },
          new PriceGroup () {
            name = "Solnetor",
            monthly = new PriceGroup.Product ()
            {
              purchaseId = m_oneMonthSolnetorSubscription,
              productId = "net.mellevel.fourchordsandroidpro.1monthsubscription_solnetor",
              price = 5.00f,
              proceeds = 5.00f - 1.5f,
            },
            yearly = new PriceGroup.Product ()
            {
              purchaseId = m_oneYearSolnetorSubscription,
              productId = "net.mellevel.fourchordsandroidpro.1yearsubscription_solnetor",
              price = 35.00f,
              proceeds = 35.00f - 10.5f,
            }
          },
          new PriceGroup () {
            name = "Increased",
            monthly = new PriceGroup.Product () {
              purchaseId = m_oneMonthIncreasedSubscription,
              productId = "net.mellevel.fourchordsjustin.onemonthautosubscription.november2017",
              price = 9.00f,
              proceeds = 9.00f-2.7f,
            },
            yearly = new PriceGroup.Product () {
              purchaseId = m_oneYearIncreasedSubscription,
              productId = "net.mellevel.fourchordsjustin.oneyearautosubscription.november2017",
              price = 65.00f,
              proceeds = 65.00f - 19.5f,
            }
          },
        };
      }
      return priceGroups;
    }
  }

  /// <summary>
  /// Goes through GetCurrentPriceGroupIndex, so the discount and issuer rules override the stored
  /// index on every read.
  /// </summary>
  public PriceGroup CurrentPriceGroup {
    get {
      return PriceGroups [GetCurrentPriceGroupIndex ()];
    }
  }

  /// <summary>
  /// Finds the group by its name rather than its enum index. The match must sit above index 0; with
  /// the present array order it is at index 1, so the Discounted group is returned.
  /// </summary>
  public PriceGroup DiscountGroup {
    get {
      var discountIndex = -1;
      for (int i = 0; i < PriceGroups.Length; i++) {
        if (PriceGroups[i].name == "Discounted") {
          discountIndex = i;
          break;
        }
      }
      if (discountIndex > 0) {
        return PriceGroups[discountIndex];
      }
      return null;
    }
  }

  /// <summary>
  /// Ten-minute window, in seconds, used by PreviousPurchaseWasRenewal.
  /// </summary>
  private static float PurchaseClickDuration {
    get {
      return 600f;
    }
  }

  /// <summary>
  /// True once more than 600 seconds have passed since the last buy click. Setting false stamps the
  /// current time, e.g. a click at 100 s keeps it false until the clock passes 700 s. Setting true
  /// backdates the stamp by the full window, so it reads true almost at once.
  /// </summary>
  public static bool PreviousPurchaseWasRenewal {
    get {
      return lastPurchaseClickTime + PurchaseClickDuration < Time.realtimeSinceStartup;
    }
    private set {
      lastPurchaseClickTime = value ? Time.realtimeSinceStartup - PurchaseClickDuration : Time.realtimeSinceStartup;
    }
  }

  /// <summary>
  /// Initializes the store only when no earlier instance already has. A first-run user who passes
  /// ShouldAssignPriceGroup is then pinned to the Increased group; because the key now exists,
  /// Start never reassigns them.
  /// </summary>
  void Start ()
  {
    if (m_StoreController == null) {
      Debug.Log ("IAP Initializing Purchasing\n");
      InitializePurchasing ();
    }
    if (ShouldAssignPriceGroup()) {
      PlayerPrefs.SetInt(PlayerPrefsKeyPriceGroup, IndexOf(PriceGroupId.Increased));
    }
  }

  /// <summary>
  /// Puts the user back to index 0; the legacy handler does the same after a legacy restore.
  /// </summary>
  public static void ResetPriceGroup() {
    PlayerPrefs.SetInt(PlayerPrefsKeyPriceGroup, IndexOf(PriceGroupId.Normal));
  }

  /// <summary>
  /// Records the first code product for each Google product id and returns true only then, so the
  /// builder registers each Google id once. Later code products with the same id share the first
  /// product's reference key.
  /// </summary>
  private bool CodeProductReferences(AppSettings.CodeProduct product) {
    string platformProductId = GetPlatformProductId(product);
    if (!productToCodeProduct.ContainsKey(platformProductId)) {
      productToCodeProduct[platformProductId] = product.GetReferenceKey();
      return true;
    }
    return false;
  }

  /// <summary>
  /// Configures the store and starts asynchronous initialization, which ends in OnInitialized or
  /// OnInitializeFailed. Returns at once if the static controller already exists.
  /// </summary>
  public void InitializePurchasing ()
  {
    if (IsInitialized ()) {
      Debug.Log ("IAP Already initialized!\n");
      return;
    }

    StandardPurchasingModule module = StandardPurchasingModule.Instance ();
    module.useMockBillingSystem = false;

    ConfigurationBuilder builder = ConfigurationBuilder.Instance (module);

    // Code products
    productToCodeProduct = new Dictionary<string, string>();
    // Each code product's reference key goes into codeProducts with a null value. Only the first
    // product per Google id is added to the builder, under that product's reference key.
    for (int i = 0; i < AppSettings.Instance().codeProducts.Length; i++) {
      string reference = AppSettings.Instance().codeProducts[i].GetReferenceKey();
      codeProducts.Add(reference, null);
      if (CodeProductReferences(AppSettings.Instance().codeProducts[i]))
      {
        builder.AddProduct(reference, ProductType.Subscription, new IDs { { AppSettings.Instance().codeProducts[i].productIdGoogle, GooglePlay.Name } });
      }
    }

    // Android related
    builder.Configure<IGooglePlayConfiguration> ().SetPublicKey (Convert.ToBase64String(AppSettings.Instance().androidLicenseKey.Value));

    // The store knows only the products added to this builder. OnInitialized can therefore price,
    // and BuyProductID can find, only these four fixed subscriptions and the code products
    // registered above. The Google public key configured just before is the Base64 form of the
    // license key bytes.
    builder.AddProduct (m_oneMonthSubscription, ProductType.Subscription, new IDs {
      { "net.mellevel.fourchordsjustin.1monthautosubscription_nov2016", GooglePlay.Name },
    });
    builder.AddProduct (m_oneYearSubscription, ProductType.Subscription, new IDs {
      { "net.mellevel.fourchordsjustin.1yearautosubscription_nov2016", GooglePlay.Name },
    });

    builder.AddProduct(m_oneMonthIncreasedSubscription, ProductType.Subscription, new IDs {
      { "net.mellevel.fourchordsjustin.onemonthautosubscription.november2017", GooglePlay.Name }
    });
    builder.AddProduct (m_oneYearIncreasedSubscription, ProductType.Subscription, new IDs {
      { "net.mellevel.fourchordsjustin.oneyearautosubscription.november2017", GooglePlay.Name }
    });

    // Registers this instance as the store listener; the builder must be complete before this
    // call.
    UnityPurchasing.Initialize (this, builder);
  }

  private void SetUpLegacySongProducts(ConfigurationBuilder builder)
  {
  }

  /// <summary>
  /// Both static references are set together in OnInitialized, so true means the store answered
  /// successfully.
  /// </summary>
  private bool IsInitialized ()
  {
    return m_StoreController != null && m_StoreExtensionProvider != null;
  }

  /// <summary>
  /// Eligible only when all of these hold: no group is stored yet, the app has not been used, the
  /// user is not premium or is on a free trial, the code issuer is not Solnetor, and discount
  /// prices are not available.
  /// </summary>
  private bool ShouldAssignPriceGroup()
  {
    return !PlayerPrefs.HasKey(PlayerPrefsKeyPriceGroup) && PlayerPrefs.GetInt("UserHasUsedTheApp", 0) == 0 && (!PlayerProfile.isPremium || AccessManager.IsOnFreeTrial)
     && (!GuitarCodeManager.IsGuitarCodeUser || GuitarCodeManager.GuitarCodeIssuer != "Solnetor") && !GuitarCodeManager.CanUseDiscountPrices;
  }

  /// <summary>
  /// Precedence: discount pricing wins, then the Solnetor issuer, then the stored index.
  /// PlayerPrefs.GetInt returns 0 (Normal) when the key is missing.
  /// </summary>
  private int GetCurrentPriceGroupIndex() {
    if (GuitarCodeManager.CanUseDiscountPrices) {
      return IndexOf(PriceGroupId.Discounted);
    }
    if (GuitarCodeManager.GuitarCodeIssuer == "Solnetor")
    {
      return IndexOf(PriceGroupId.Solnetor);
    }
    return PlayerPrefs.GetInt(PlayerPrefsKeyPriceGroup);
  }

  /// <summary>
  /// Plain cast, e.g. PriceGroupId.Increased gives 4; correct only while the enum order matches the
  /// PriceGroups array.
  /// </summary>
  private static int IndexOf(PriceGroupId id) {
    return (int)id;
  }
  
  private PriceGroup GetPriceGroup(PriceGroupId id) {
    return PriceGroups[IndexOf(id)];
  }

  /// <summary>
  /// Accepts only the two generic ids and returns the current group's store price string, which is
  /// null before OnInitialized. Any other id throws ArgumentException.
  /// </summary>
  public string LocalizedPriceForProduct(string product) {
    if (product == m_oneMonthSubscription) {
      return CurrentPriceGroup.monthly.localizedPrice;
    }
    else if (product == m_oneYearSubscription) {
      return CurrentPriceGroup.yearly.localizedPrice;
    }
    throw new ArgumentException ("Invalid product identifier");
  }

  /// <summary>
  /// Code products are looked up by their Google id here, which is also the key of
  /// productToCodeProduct.
  /// </summary>
  public string GetPlatformProductId(AppSettings.CodeProduct product) {
    return product.productIdGoogle;
  }

  /// <summary>
  /// Follows code → code product → Google id → first reference key → store product. Returns the
  /// store's price string, or an empty string while the store has not returned the product. The
  /// dictionary indexer throws if the Google id was never registered in InitializePurchasing.
  /// </summary>
  public string GetPriceStringForCodeProduct(string code) {
    string result = string.Empty;
    AppSettings.CodeProduct product = AppSettings.GetCodeProductForCode(code);
    string referenceKey = productToCodeProduct[GetPlatformProductId(product)];
    if (codeProducts.ContainsKey(referenceKey) && codeProducts[referenceKey] != null) {
      result = codeProducts[referenceKey].metadata.localizedPriceString;
    }
    return result;
  }

  /// <summary>
  /// Buys the product registered for the code's Google id, which may be another code product's
  /// reference when ids are shared. Setting the renewal flag false opens the ten-minute window, so
  /// the following ProcessPurchase counts as a fresh purchase. A reference missing from
  /// codeProducts calls purchaseFailedCallback directly.
  /// </summary>
  public void BuyCodeProduct(string code) {
    PreviousPurchaseWasRestore = false;
    PreviousPurchaseWasRenewal = false;

    AppSettings.CodeProduct product = AppSettings.GetCodeProductForCode(code);
    string productReference = productToCodeProduct[GetPlatformProductId(product)];
    string buyableProductId = productReference;
    if (!codeProducts.ContainsKey(productReference)) {
      purchaseFailedCallback();
      return;
    }
    BuyProductID(buyableProductId);
  }

  /// <summary>
  /// Maps the generic monthly id to the current group's monthly purchase id; any other argument,
  /// unknown ids included, maps to the yearly one. Example: with the Increased group active,
  /// m_oneMonthSubscription becomes m_oneMonthIncreasedSubscription.
  /// </summary>
  public void BuyProduct (string buyableProductId)
  {
    PreviousPurchaseWasRestore = false;
    PreviousPurchaseWasRenewal = false;

    var platformProductId = buyableProductId == m_oneMonthSubscription ?
      CurrentPriceGroup.monthly.purchaseId : CurrentPriceGroup.yearly.purchaseId;
    Debug.Log("IAP Buying : " + buyableProductId + " -> " + platformProductId + "\n");
    BuyProductID(platformProductId);
  }

  /// <summary>
  /// Starts an asynchronous store purchase whose result arrives in ProcessPurchase or
  /// OnPurchaseFailed. The following cases are only logged, and neither callback fires: the store
  /// is not initialized, the id is unknown or unavailable, or the call throws.
  /// </summary>
  void BuyProductID (string productId)
  {

    try {
      if (IsInitialized ()) {
        Product product = m_StoreController.products.WithID (productId);
        if (product != null && product.availableToPurchase) {
          Debug.Log (string.Format ("IAP Purchasing product asychronously: '{0}'/n", product.definition.id));
          m_StoreController.InitiatePurchase (product);
        } else {
          Debug.Log ("IAP BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase\n");
        }
      } else {
        Debug.Log ("IAP BuyProductID FAIL. Not initialized.\n");
      }
    } catch (Exception e) {
      Debug.Log ("IAP BuyProductID: FAIL. Exception during purchase. " + e + "\n");
    }
  }

  /// <summary>
  /// Sets the restore flag before the initialization check, so it stays set even when the method
  /// returns early. On Apple platforms, restored transactions are delivered through
  /// ProcessPurchase. onRestoreComplete runs after the restore callback whatever its result.
  /// </summary>
  public void RestorePurchases ()
  {
    PreviousPurchaseWasRestore = true;

    if (!IsInitialized ()) {
      Debug.Log ("IAP RestorePurchases FAIL. Not initialized.\n");
      return;
    }

    if (Application.platform == RuntimePlatform.IPhonePlayer ||
      Application.platform == RuntimePlatform.OSXPlayer ||
        Application.platform == RuntimePlatform.tvOS) {
      Debug.Log ("IAP RestorePurchases started ...");

      var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions> ();
      apple.RestoreTransactions ((result) => {
        if (result) {
          // This does not mean anything was restored,
          // merely that the restoration process succeeded.
          Debug.Log ("IAP RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.\n");
        } else {
          // Restoration failed.
          Debug.Log ("IAP RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.\n");
        }
        if (onRestoreComplete != null) {
          onRestoreComplete ();
        }
      });
    } else {
      Debug.Log ("IAP RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform + "\n");
    }
  }

  /// <summary>
  /// Creates the validator on first use with both tangle data sets. ProcessPurchase uses the same
  /// field, so whichever method creates it first decides which Google key it holds. Validation
  /// failures are logged and the receipt is dropped.
  /// </summary>
  private void ValidateReceiptLocally(PurchaseEventArgs e) {
    if (validator == null) {
      validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
    }
    try {
      var result = validator.Validate(e.purchasedProduct.receipt);
      HandleReceipt(result, e.purchasedProduct);
    }
    catch (IAPSecurityException) {
      Debug.Log ("IAP Security exception\n");
    }
  }

  /// <summary>
  /// Logs every receipt and tracks it for analytics; Apple receipts whose product id matches the
  /// product's store id go on to ProcessIOSPurchase. A subscription whose expiry is at most two
  /// days past uses that expiry. An older or unset expiry is passed on only outside a restore, with
  /// the current time and expDateIsReal false, so stale restored subscriptions are skipped.
  /// Non-subscription products use the current time.
  /// </summary>
  private void HandleReceipt(IPurchaseReceipt[] result, Product product) {
    foreach (IPurchaseReceipt productReceipt in result) {
      Debug.Log ("HandleReceipt: " + productReceipt.ToString() + "\n");
      RemotingManager.Analytics.Track (productReceipt);
      GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
      if (null != google) {
      }
      AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
      if (null != apple) {
        Debug.Log(ToString(apple) + "\n");

        if (product.definition.storeSpecificId == apple.productID) {
          // If apple product ids match, assuming, that latest expiration date belongs to this product
          if (product.definition.type == ProductType.Subscription) {
            bool isTrialReceipt = IsTrialReceipt(product.definition.id, apple);
            bool isSandboxReceipt = IsSandboxReceipt(product.definition.id, apple);
            if (isTrialReceipt) {
              Debug.Log("Receipt " + apple.transactionID + " is for the trial transaction\n");
            }
            if (IsReasonableSubscriptionEndDate(apple.subscriptionExpirationDate)) {
              ProcessIOSPurchase(product, apple.subscriptionExpirationDate, true, isTrialReceipt, isSandboxReceipt);
            } else if (!PreviousPurchaseWasRestore) {
              ProcessIOSPurchase(product, DateTime.Now, false, isTrialReceipt, isSandboxReceipt);
            }
          } else {
            ProcessIOSPurchase(product, DateTime.Now, false, false, false);
          }
        } else {
          // This is not the product that is now being purchased
        }
      }
    }
  }

  //  
  // --- IStoreListener
  //

  public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
  {
    // Stores the controller and extensions and enables the waiting buttons. It then copies store
    // metadata for each registered product into its price group, the matching price field and
    // codeProducts.
    Debug.Log ("IAP OnInitialized: PASS\n");

    // Overall Purchasing system, configured with products for this application.
    m_StoreController = controller;
    // Store specific subsystem, for accessing device-specific store features.
    m_StoreExtensionProvider = extensions;

    foreach (Button button in enableWhenInitialized) {
      button.interactable = true;
    }

    Product[] products = controller.products.all;
    for (int i = 0; i < products.Length; i++) {
      if (products[i].definition.id == m_oneMonthSubscription) {
        GetPriceGroup(PriceGroupId.Normal).monthly.localizedPrice = products[i].metadata.localizedPriceString;
        GetPriceGroup(PriceGroupId.Normal).monthly.localizedPricePerMonth = products[i].metadata.localizedPriceString;
        m_localizedPriceForMonthly = products[i].metadata.localizedPriceString;
      } else if (products[i].definition.id == m_oneYearSubscription) {
        GetPriceGroup(PriceGroupId.Normal).yearly.localizedPrice = products[i].metadata.localizedPriceString;
        // Yearly entries also get a per-month figure: CalculateMonthlyPrice on the decimal price
        // plus the ISO currency code, e.g. 35.00 in USD gives "2.91 USD". Monthly entries reuse
        // the full price string.
        GetPriceGroup(PriceGroupId.Normal).yearly.localizedPricePerMonth = CalculateMonthlyPrice(products[i].metadata.localizedPrice) + " " + products[i].metadata.isoCurrencyCode;
        m_localizedPriceForYearly = products[i].metadata.localizedPriceString;
      } else if (products[i].definition.id == m_oneMonthDiscountedSubscription) {
        GetPriceGroup(PriceGroupId.Discounted).monthly.localizedPrice = products[i].metadata.localizedPriceString;
        GetPriceGroup(PriceGroupId.Discounted).monthly.localizedPricePerMonth = products[i].metadata.localizedPriceString;
        m_localizedPriceForMonthlyDiscounted = products[i].metadata.localizedPriceString;
      } else if (products[i].definition.id == m_oneYearDiscountedSubscription) {
        GetPriceGroup(PriceGroupId.Discounted).yearly.localizedPrice = products[i].metadata.localizedPriceString;
        GetPriceGroup(PriceGroupId.Discounted).yearly.localizedPricePerMonth = CalculateMonthlyPrice(products[i].metadata.localizedPrice) + " " + products[i].metadata.isoCurrencyCode;
        m_localizedPriceForYearlyDiscounted = products[i].metadata.localizedPriceString;
      } else if (products[i].definition.id == m_oneMonthIncreasedSubscription) {
        GetPriceGroup(PriceGroupId.Increased).monthly.localizedPrice = products[i].metadata.localizedPriceString;
        GetPriceGroup(PriceGroupId.Increased).monthly.localizedPricePerMonth = products[i].metadata.localizedPriceString;
        m_localizedPriceForMonthlyIncreased = products[i].metadata.localizedPriceString;
      } else if (products[i].definition.id == m_oneYearIncreasedSubscription) {
        GetPriceGroup(PriceGroupId.Increased).yearly.localizedPrice = products[i].metadata.localizedPriceString;
        GetPriceGroup(PriceGroupId.Increased).yearly.localizedPricePerMonth = CalculateMonthlyPrice(products[i].metadata.localizedPrice) + " " + products[i].metadata.isoCurrencyCode;
        m_localizedPriceForYearlyIncreased = products[i].metadata.localizedPriceString;
      }
      
      // This chain is separate from the one above. With distinct ids, at most one branch across
      // both chains matches a product.
      if (products[i].definition.id == m_oneYearSubscriptionPriceGroup3) {
        GetPriceGroup(PriceGroupId.Testing3).yearly.localizedPrice = products[i].metadata.localizedPriceString;
        GetPriceGroup(PriceGroupId.Testing3).yearly.localizedPricePerMonth = CalculateMonthlyPrice(products[i].metadata.localizedPrice) + " " + products[i].metadata.isoCurrencyCode;
      }
      else if (products[i].definition.id == m_oneMonthSolnetorSubscription)
      {
        GetPriceGroup(PriceGroupId.Solnetor).monthly.localizedPrice = products[i].metadata.localizedPriceString;
        GetPriceGroup(PriceGroupId.Solnetor).monthly.localizedPricePerMonth = products[i].metadata.localizedPriceString;
        m_localizedPriceForMonthlySolnetor = products[i].metadata.localizedPriceString;
      }
      else if (products[i].definition.id == m_oneYearSolnetorSubscription)
      {
        GetPriceGroup(PriceGroupId.Solnetor).yearly.localizedPrice = products[i].metadata.localizedPriceString;
        GetPriceGroup(PriceGroupId.Solnetor).yearly.localizedPricePerMonth = CalculateMonthlyPrice(products[i].metadata.localizedPrice) + " " + products[i].metadata.isoCurrencyCode;
        m_localizedPriceForYearlySolnetor = products[i].metadata.localizedPriceString;
      }


      // Product ids here are builder ids, which for code products are reference keys. Only the
      // first reference per Google id receives a product; the others stay null.
      if (codeProducts.ContainsKey(products[i].definition.id)) {
        codeProducts[products[i].definition.id] = products[i];
      }

      // Any registered product that the store reports as owned grants premium through
      // EnablePremium(7, true), on each initialization.
      if (products[i].hasReceipt) {
        AccessManager.EnablePremium(7, true);
      }
    }
  }

  /// <summary>
  /// Only logs. IsInitialized stays false, so later buys and restores just log and return.
  /// </summary>
  public void OnInitializeFailed (InitializationFailureReason error)
  {
    Debug.Log ("IAP OnInitializeFailed InitializationFailureReason:" + error + "\n");
  }


  //  
  // --- IStoreListener
  //
  public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
    // Handles only subscriptions that carry a receipt. Validation uses the shared validator,
    // created here from the raw license key bytes if it does not exist yet; Google receipts are
    // tracked for analytics. An IAPSecurityException flips the outcome flags, calls
    // purchaseFailedCallback and still returns Complete, finishing the transaction with the store
    // without granting premium.
    if (args.purchasedProduct.hasReceipt &&
        IsSubscriptionProduct(args.purchasedProduct.definition.id)) {
      m_purchaseCompleted = true;
      m_purchaseFailed = false;

      bool validReceipt = true;
      try {
        if (validator == null) {
          validator = new CrossPlatformValidator(AppSettings.Instance().androidLicenseKey.Value, AppleTangle.Data(), Application.identifier);
        }
        var result = validator.Validate(args.purchasedProduct.receipt);
        foreach (IPurchaseReceipt productReceipt in result) {
          GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
          if (google != null) {
            RemotingManager.Analytics.Track (productReceipt);
          } else {
            Debug.Log("Not a GooglePlayReceipt\n");
          }
        }
      }
      catch (IAPSecurityException) {
        Debug.Log ("IAP Security exception\n");
        validReceipt = false;
      }

      if (!validReceipt) {
        m_purchaseCompleted = false;
        m_purchaseFailed = true;
        if (purchaseFailedCallback != null) {
          purchaseFailedCallback ();
        }
        return PurchaseProcessingResult.Complete;
      }

      // Monthly is checked first, so an id matching both tests is reported as monthly. Proceeds
      // and purchase id come from CurrentPriceGroup at the time of processing, not from the group
      // of the purchased product.
      if (IsMonthlySubscriptionProduct(args.purchasedProduct.definition.id)) { 
        AccessManager.IsSubscription = true;
        ReportVipPurchaseToAnalytics(CurrentPriceGroup.monthly.proceeds,
          CurrentPriceGroup.monthly.purchaseId, args.purchasedProduct.definition.storeSpecificId,
          SubscriptionLength.Monthly, false, false, false);
      }
      else if (IsYearlySubscriptionProduct(args.purchasedProduct.definition.id)) {
        AccessManager.IsSubscription = true;
        ReportVipPurchaseToAnalytics(CurrentPriceGroup.yearly.proceeds,
          CurrentPriceGroup.yearly.purchaseId, args.purchasedProduct.definition.storeSpecificId,
          SubscriptionLength.Yearly, false, false, false);
      }
      AccessManager.EnablePremium(7, true);
    } else {
      // Android does not have Receipts without purchases
      // iPhone DOES have them, and need to be validated,
      // after which we will know when the start and end of the product purchased are
      Debug.Log(string.Format("IAP ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
    }
    // Runs after both the granted purchase and the unrecognized-product branch; only the
    // failed-validation path returns before it.
    if (purchaseSucceededCallback != null) {
      purchaseSucceededCallback ();
    }
    
    // Complete tells Unity IAP the transaction is finished and need not be kept pending.
    return PurchaseProcessingResult.Complete;
  }


  private void ProcessIOSPurchase(Product product, DateTime latestExpiration, bool expDateIsReal, bool isTrial, bool isSandbox) {
  }

  /// <summary>
  /// Grants access for a legacy Apple product by its store id. An id that yields a VIP length
  /// grants premium for daysToExpiration when that is positive, otherwise for the VIP length. An id
  /// containing the song prefix unlocks the matching catalog song. Missing store ids and products
  /// without a receipt reach only the final failure report. Unknown ids and unfound songs call
  /// purchaseFailedCallback twice: once in their branch and once in the final check.
  /// </summary>
  private void CheckAndHandleIOSLegacyPurchases (Product product, float daysToExpiration) {
    var couldHandle = false;
    if (product.definition.storeSpecificId != null && product.hasReceipt) {
      float vipLength = GetVipLengthFromStoreId (product.definition.storeSpecificId);
      var eventParams = new string[] { "product:" + product.definition.storeSpecificId };
      // GetVipLengthFromStoreId returns 0 when no period matches, so passing this test means the
      // store id named a known period.
      if (vipLength > 0.1f) {
        m_purchaseCompleted = true;
        m_purchaseFailed = false;
        if (daysToExpiration > 0) {
          AccessManager.EnablePremium (daysToExpiration, true);
        } else {
          AccessManager.EnablePremium (vipLength, true);
        }
        couldHandle = true;
        MellevelAnalytics.Instance ().FlurryLogEvent ("VipLegacyPurchaseSucceeded", eventParams);
        var parameters = new Dictionary<string, object> {
          { "product", product.definition.storeSpecificId },
          { "restore", PreviousPurchaseWasRestore }
        };
        MellevelAnalytics.Instance ().MixpanelLogEvent ("VipLegacyPurchaseSucceeded", parameters);
        PlayerPrefs.SetInt(PlayerPrefsKeyPriceGroup, IndexOf(PriceGroupId.Normal));
      } else if (product.definition.storeSpecificId.Contains ("net.mellevel.fourchordspro")) { // handle old songbook and song codes
        Song song = catalog.RequestSongWithAppleProductId (product.definition.storeSpecificId);
        Debug.Log ("Restoring song: " + song);
        if (song != null) {
          song.isFree = true;
          PlayerProfile.CacheSong (song);
          PlayerProfile.AddSongbookSongId (string.Empty, song.songIdInList);
          catalog.UpdateMySongbook ();
          couldHandle = true;
          MellevelAnalytics.Instance ().FlurryLogEvent ("SongLegacyPurchaseSucceeded", eventParams);
          var parameters = new Dictionary<string, object> {
            { "product", product.definition.storeSpecificId },
            { "restore", PreviousPurchaseWasRestore }
          };
          MellevelAnalytics.Instance ().MixpanelLogEvent ("SongLegacyPurchaseSucceeded", parameters);
        } else {
          Debug.Log (string.Format ("IAP ProcessPurchase: FAIL. Unrecognized store ID: '{0}'", product.definition.storeSpecificId));
          MellevelAnalytics.Instance ().FlurryLogEvent ("SongLegacyUnknownPurchaseFailed", eventParams);
          var parameters = new Dictionary<string, object> {
            { "product", product.definition.storeSpecificId }
          };
          MellevelAnalytics.Instance ().MixpanelLogEvent ("SongLegacyUnknownPurchaseFailed", parameters);
          if (purchaseFailedCallback != null) {
            purchaseFailedCallback ();
          }
        }
        // Runs whether or not the song was found, so every song-prefix id resets the price group
        // to Normal.
        PlayerPrefs.SetInt(PlayerPrefsKeyPriceGroup, IndexOf(PriceGroupId.Normal));
      } else {
        Debug.Log (string.Format ("IAP ProcessPurchase: FAIL. Unrecognized store ID: '{0}'\n", product.definition.storeSpecificId));
        MellevelAnalytics.Instance ().FlurryLogEvent ("VipUnknownPurchaseFailed", eventParams);
        var parameters = new Dictionary<string, object> {
          { "product", product.definition.storeSpecificId }
        };
        MellevelAnalytics.Instance ().MixpanelLogEvent ("VipUnknownPurchaseFailed", parameters);
        if (purchaseFailedCallback != null) {
          purchaseFailedCallback ();
        }
      }
    }

    if (!couldHandle) {
      Debug.Log (string.Format ("IAP ProcessIOSPurchase: FAIL. Unrecognized product: '{0}'\n", product.definition.id));
      MellevelAnalytics.Instance ().FlurryLogEvent ("VipNoStoreIdForPurchase", new string[] { "id:" + product.definition.id });
      var parameters = new Dictionary<string, object> {
        { "id", product.definition.id }
      };
      MellevelAnalytics.Instance ().MixpanelLogEvent ("VipNoStoreIdForPurchase", parameters);
      if (purchaseFailedCallback != null) {
        purchaseFailedCallback ();
      }
    }
  }

  /// <summary>
  /// Checks substrings in this order and returns the first match, e.g. an id containing "1year"
  /// gives 370; an id matching none gives 0. The result is passed to EnablePremium in the same slot
  /// as daysToExpiration.
  /// </summary>
  private float GetVipLengthFromStoreId (string storeId) {
    float vipLength = 0;
    if (storeId.Contains ("1month")) {
      vipLength = 33;
    } else if (storeId.Contains("6months")) {
      vipLength = 190;
    } else if (storeId.Contains("1week")) {
      vipLength = 9;
    } else if (storeId.Contains("1year")) {
      vipLength = 370;
    }
    return vipLength;
  }

  /// <summary>
  /// Converts the expiry to local time and returns the fractional days left, negative once it has
  /// passed, e.g. 36 hours ahead gives 1.5.
  /// </summary>
  private float GetDaysToExpiration(DateTime latestExpiration) {
    DateTime expDate = latestExpiration.ToLocalTime ();
    return (float)(expDate - DateTime.Now).TotalDays;
  }

  /// <summary>
  /// Sends the purchase and its proceeds to TrackPurchase, then logs the same event name to both
  /// Flurry and Mixpanel with the store id.
  /// </summary>
  private void ReportVipPurchaseToAnalytics(float proceeds, string purchaceId, string storeId, SubscriptionLength sLength, bool wasRestore, bool isTrial, bool isSandbox) {
    MellevelAnalytics.Instance ().TrackPurchase (purchaceId, storeId, string.Empty, proceeds, false, false);
    var eventParams = new string[] { "product:" + storeId };
    MellevelAnalytics.Instance ().FlurryLogEvent ("VIP_PURCHASE_SUCCEEDED", eventParams);

    var parameters = new Dictionary<string, object> {
          { "product", storeId }
        };
    MellevelAnalytics.Instance ().MixpanelLogEvent ("VIP_PURCHASE_SUCCEEDED", parameters);
  }

  /// <summary>
  /// Records the failure: the outcome flags flip, purchaseFailedCallback runs, and the product id
  /// and reason go to both analytics event logs.
  /// </summary>
  public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason)
  {
    Debug.Log (string.Format ("IAP OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    m_purchaseCompleted = false;
    m_purchaseFailed = true;
    if (purchaseFailedCallback != null) {
      purchaseFailedCallback ();
    }

    MellevelAnalytics.Instance ().FlurryLogEvent ("VipPurchaseFailed", new Dictionary<string, string> {
                { "id", product.definition.id },
                {"reason", failureReason.ToString()}
            });
    var parameters = new Dictionary<string, object> {
          { "id", product.definition.id },
          { "reason", failureReason.ToString() }
        };
    MellevelAnalytics.Instance ().MixpanelLogEvent ("VipPurchaseFailed", parameters);
  }

  /// <summary>
  /// Case-insensitive match against the fixed monthly ids, or a code product whose reference key
  /// has a monthly period. The code-product lookup runs before any comparison.
  /// </summary>
  public bool IsMonthlySubscriptionProduct (string purchaseId)
  {
    var product = AppSettings.GetCodeProductForReferenceKey(purchaseId);
    return string.Equals (purchaseId, m_oneMonthSubscription, StringComparison.OrdinalIgnoreCase) ||
    string.Equals(purchaseId, m_oneMonthSubscriptionPriceGroup1, StringComparison.OrdinalIgnoreCase) ||
    string.Equals(purchaseId, m_oneMonthSubscriptionPriceGroup2, StringComparison.OrdinalIgnoreCase) ||
    string.Equals(purchaseId, m_oneMonthDiscountedSubscription, StringComparison.OrdinalIgnoreCase) ||
    string.Equals(purchaseId, m_oneMonthSolnetorSubscription, StringComparison.OrdinalIgnoreCase) ||
    string.Equals(purchaseId, m_oneMonthIncreasedSubscription, StringComparison.OrdinalIgnoreCase) ||
    product.subscriptionPeriod == AppSettings.SubscriptionPeriod.MONTHLY;
  }

  /// <summary>
  /// Same test as the monthly one, for the yearly ids, including the Testing 3 group's yearly id.
  /// </summary>
  public bool IsYearlySubscriptionProduct (string purchaseId)
  {
    var product = AppSettings.GetCodeProductForReferenceKey(purchaseId);
    return string.Equals (purchaseId, m_oneYearSubscription, StringComparison.OrdinalIgnoreCase) ||
    string.Equals(purchaseId, m_oneYearSubscriptionPriceGroup1, StringComparison.OrdinalIgnoreCase) ||
    string.Equals(purchaseId, m_oneYearSubscriptionPriceGroup2, StringComparison.OrdinalIgnoreCase) ||
    string.Equals(purchaseId, m_oneYearSubscriptionPriceGroup3, StringComparison.OrdinalIgnoreCase) ||
    string.Equals(purchaseId, m_oneYearDiscountedSubscription, StringComparison.OrdinalIgnoreCase) ||
    string.Equals(purchaseId, m_oneYearSolnetorSubscription, StringComparison.OrdinalIgnoreCase) || 
    string.Equals(purchaseId, m_oneYearIncreasedSubscription, StringComparison.OrdinalIgnoreCase) || 
    product.subscriptionPeriod == AppSettings.SubscriptionPeriod.YEARLY;
  }

  /// <summary>
  /// Only the Testing 3 yearly product counts as a trial product.
  /// </summary>
  public bool IsTrialSubscriptionProduct (string purchaseId)
  {
    return string.Equals (purchaseId, m_oneYearSubscriptionPriceGroup3, StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// A product is a subscription when either period test matches; ProcessPurchase logs everything
  /// else as unrecognized.
  /// </summary>
  public bool IsSubscriptionProduct (string purchaseId)
  {
    return IsYearlySubscriptionProduct (purchaseId) || IsMonthlySubscriptionProduct (purchaseId);
  }

  /// <summary>
  /// A trial receipt is the first transaction of the trial product (transaction id equals the
  /// original id) whose active span is close to the trial length. Example: a production purchase on
  /// day 0 expiring on day 31 is 1 day off from 30 days, under the 5-day margin, so true. In
  /// sandbox, a 5.5-minute span against 5 minutes is within the 1-minute margin.
  /// </summary>
  private bool IsTrialReceipt (string purchaseId, AppleInAppPurchaseReceipt receipt) {
    if (IsTrialSubscriptionProduct(purchaseId) &&
        string.Equals(receipt.transactionID, receipt.originalTransactionIdentifier, StringComparison.OrdinalIgnoreCase)) {
      bool isSandbox = IsSandboxReceipt(purchaseId, receipt);
      TimeSpan accActivePeriodEstimate = receipt.subscriptionExpirationDate - receipt.purchaseDate;
      TimeSpan margin = isSandbox ? TimeSpan.FromMinutes(1f) : TimeSpan.FromDays(5f);
      return (accActivePeriodEstimate - TrialPeriodDuration(purchaseId, isSandbox)).Duration() < margin;
    }
    return false;
  }

  /// <summary>
  /// Treats a receipt as sandbox when its span from purchase to expiry is strictly between 0 and
  /// 100 minutes. An unset expiry gives a negative span and a month-long span exceeds the limit, so
  /// both give false.
  /// </summary>
  private bool IsSandboxReceipt(string purchaseId, AppleInAppPurchaseReceipt receipt) {
    TimeSpan accActivePeriodEstimate = receipt.subscriptionExpirationDate - receipt.purchaseDate;
    return 0f < accActivePeriodEstimate.TotalMinutes && accActivePeriodEstimate.TotalMinutes < 100f;
  }

  /// <summary>
  /// Thirty days, or five minutes in sandbox, for the Testing 3 yearly product; zero for every
  /// other id.
  /// </summary>
  private TimeSpan TrialPeriodDuration(string purchaseId, bool isSandbox = false) {
    if (string.Equals(purchaseId, m_oneYearSubscriptionPriceGroup3, StringComparison.OrdinalIgnoreCase)) {
      return isSandbox ? TimeSpan.FromMinutes(5f) : TimeSpan.FromDays(30f);
    } else {
      return new TimeSpan(0);
    }
  }

  /// <summary>
  /// Multi-line dump of the receipt fields for the HandleReceipt log.
  /// </summary>
  private string ToString (AppleInAppPurchaseReceipt r) {
    return 
    "productID " + r.productID +
    "\noriginalPurchaseDate " + r.originalPurchaseDate +
    "\npurchaseDate " + r.purchaseDate +
    "\nsubscriptionExpirationDate " + r.subscriptionExpirationDate +
    "\ncancellationDate " + r.cancellationDate +
    "\noriginalTransactionIdentifier " + r.originalTransactionIdentifier +
    "\ntransactionID " + r.transactionID +
    "\nquantity " + r.quantity;
  }

  /// <summary>
  /// Accepts any expiry other than DateTime.MinValue that is at most two days in the past. Example:
  /// one that ended yesterday gives true; one that ended three days ago gives false.
  /// </summary>
  private bool IsReasonableSubscriptionEndDate(DateTime dateTime) {
    // For Solnetor, might be year, might be 2 month. Make it 2 days
    if (dateTime != DateTime.MinValue && dateTime >= DateTime.Now.AddDays(-2)) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Scans the groups in array order, skipping null monthly or yearly entries and comparing
  /// case-insensitively. The index is cast back to the enum, so the array order must match it;
  /// unknown ids fall back to Normal.
  /// </summary>
  private PriceGroupId PriceGroupIdOfPurchase (string purchaseId)
  {
    for (int groupId = 0; groupId < PriceGroups.Length; groupId++) {
      if ((PriceGroups[groupId].monthly != null && string.Equals (purchaseId, PriceGroups[groupId].monthly.purchaseId, StringComparison.OrdinalIgnoreCase)) ||
          (PriceGroups[groupId].yearly != null && string.Equals (purchaseId, PriceGroups[groupId].yearly.purchaseId, StringComparison.OrdinalIgnoreCase))) {
        return (PriceGroupId)groupId;
      }
    }

    return PriceGroupId.Normal;
  }

  /// <summary>
  /// Floors to whole cents before rounding, so the result never exceeds the true monthly share,
  /// e.g. 65 / 12 = 5.4166… → 541.66 → 541 → 5.41. The string uses the current culture's decimal
  /// separator.
  /// </summary>
  public static string CalculateMonthlyPrice (decimal price)
  {
    decimal monthlyPrice = Math.Round (Math.Floor (price / 12m * 100m) / 100m, 2);
    string roundedPrice = monthlyPrice.ToString ();

    return roundedPrice;
  }

  /// <summary>
  /// Period passed to ReportVipPurchaseToAnalytics by ProcessPurchase.
  /// </summary>
  public enum SubscriptionLength
  {
    Monthly,
    Yearly
  }

  /// <summary>
  /// Parameterless callbacks assigned from outside; most call sites null-check them before
  /// invoking.
  /// </summary>
  public delegate void PurchaseFailedCallback ();

  public delegate void PurchaseSucceededCallback ();

  public delegate void RestoreComplete ();
}
