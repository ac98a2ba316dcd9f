/*
 * A singleton that shows the purchase screen and relays store events between the purchasing
 * manager and the on-screen IPurchaseScreen. Remote config names an asset bundle and a prefab, and
 * LoadRemoteConfigBundles loads them asynchronously into purchaseScreenPrefab. Open builds
 * nothing, and shows a retry overlay instead, until that prefab exists and the store is Online.
 * Otherwise it instantiates the prefab, wires the screen, subscribes to purchasing events, fills
 * text assets and products from config, and presents the view. Close unsubscribes and dismisses
 * the view, and DestroyOverlay removes the instance. Purchase and restore results show overlays
 * here first and are then forwarded to the screen.
 */
using System.Collections.Generic;
using Modules.Config;
using Peldevio;
using Peldevio.Monetization;
using Peldevio.Monetization.Internal;
using UnityEngine;
using UnityEngine.Events;

public class PurchaseScreenController : SingletonBehaviour<PurchaseScreenController>
{
    /// <summary>
    /// These delegates are stored in fields so that DisconnectListeners removes the same instances
    /// that ConnectListeners added.
    /// </summary>
    private UnityAction<IProduct> OnProcessing;

    private UnityAction<IPurchase, IProduct> OnPurchaseSucceeded;

    private UnityAction<IProduct, PurchasingError> OnPurchaseFailed;

    private UnityAction OnRestoringPurchases;

    private UnityAction OnPurchaseRestoreSucceed;

    private UnityAction OnPurchaseRestoreFailed;

    [SerializeField]
    private string assetBundleName;

    [SerializeField]
    private GameObject purchaseScreenPrefab;

    [SerializeField]
    private GameObject defaultPurchaseScreenPrefab;

    /// <summary>
    /// Each Open sets this from the new view's component, and ConnectListeners binds two of its
    /// methods, so it must be assigned before listeners are connected.
    /// </summary>
    [SerializeField]
    private IPurchaseScreen purchaseScreen;

    [SerializeField]
    private PresentNavigationController navigationController;

    /// <summary>
    /// This is the instance created by the latest successful Open; Close and DestroyOverlay both
    /// act on it.
    /// </summary>
    private GameObject view;

    public RectTransform targetRect;

    /// <summary>
    /// This flag keeps PurchaseSucceeded and ShowSucceededOverlay from stacking two success
    /// overlays. The overlay's confirm action clears it.
    /// </summary>
    private bool isPurchaseSucceededOverlayShowing;

    /// <summary>
    /// ShowSucceededOverlay removes every OnPurchasingSucceeded listener when confirmed, so this
    /// must be called again to react to a later success.
    /// </summary>
    public void ConnectRestoreListeners()
    {
        PurchasingManager.OnPurchasingSucceeded.AddListener(ShowSucceededOverlay);
    }

    /// <summary>
    /// This has to run after purchaseScreen is assigned, because Processing and RestoringPurchases
    /// are bound to that particular screen instance.
    /// </summary>
    private void ConnectListeners()
    {
        OnPurchaseSucceeded = PurchaseSucceeded;
        OnPurchaseFailed = PurchaseFailed;
        OnProcessing = purchaseScreen.Processing;
        OnRestoringPurchases = purchaseScreen.RestoringPurchases;
        OnPurchaseRestoreSucceed = RestorePurchasesSucceeded;
        OnPurchaseRestoreFailed = RestorePurchasesFailed;

        PurchasingManager.OnPurchaseRestoreBegin.AddListener(OnRestoringPurchases);
        PurchasingManager.OnRestoreProcessingSucceeded.AddListener(OnPurchaseRestoreSucceed);
        PurchasingManager.OnPurchaseRestoredFailed.AddListener(OnPurchaseRestoreFailed);

        PurchasingManager.OnPurchaseProcessingBegin.AddListener(OnProcessing);
        PurchasingManager.OnPurchaseProcessingSucceeded.AddListener(OnPurchaseSucceeded);
        PurchasingManager.OnPurchaseProcessingFailed.AddListener(OnPurchaseFailed);
    }

    private void DisconnectListeners()
    {
        PurchasingManager.OnPurchaseRestoreBegin.RemoveListener(OnRestoringPurchases);
        PurchasingManager.OnRestoreProcessingSucceeded.RemoveListener(OnPurchaseRestoreSucceed);
        PurchasingManager.OnPurchaseRestoredFailed.RemoveListener(OnPurchaseRestoreFailed);

        PurchasingManager.OnPurchaseProcessingBegin.RemoveListener(OnProcessing);
        PurchasingManager.OnPurchaseProcessingSucceeded.RemoveListener(OnPurchaseSucceeded);
        PurchasingManager.OnPurchaseProcessingFailed.RemoveListener(OnPurchaseFailed);
    }

    public void LoadRemoteConfigBundles()
    {
        // The bundle name "default" loads nothing, so purchaseScreenPrefab keeps whatever value it
        // already has.
        assetBundleName = AppConfig.MonetizationOption.PurchaseScreenConfig.assetBundle;
        if (assetBundleName != "default")
        {
            AssetBundleManager.LoadAssetBundle(assetBundleName, 1, "PurchaseScreens/", BundleLoaded);
        }
    }

    public void BundleLoaded(AssetBundleManager.AssetLoader loader)
    {
        // A failed bundle load clears the prefab, which makes Open show the not-ready overlay
        // instead of a screen.
        if (loader.AssetBundle == null)
        {
            purchaseScreenPrefab = null;
            return;
        }

        // The configured prefab name gets ".prefab" appended, and PrefabLoaded receives the loaded
        // object.
        loader.LoadAsset<GameObject>(AppConfig.MonetizationOption.PurchaseScreenConfig.prefab + ".prefab", PrefabLoaded);
    }

    public void PrefabLoaded(GameObject baseObject)
    {
        // A null result also clears the prefab, so Open keeps showing the not-ready overlay rather
        // than building a screen.
        if (baseObject != null)
        {
            purchaseScreenPrefab = baseObject;
        }
        else
        {
            purchaseScreenPrefab = null;
        }
    }

    //Purchase the product with the given id.
    public void Purchase(string id)
    {
        PurchasingManager.Purchase(id);
    }

    //What to do when the user wants to restore purchases.
    public void RestorePurchases()
    {
        PurchasingManager.RestorePurchases();
    }

    /// <summary>
    /// This overload passes immediately as false, so the screen is presented with animation.
    /// </summary>
    public void Open(PurchaseWindowContext context = null)
    {
        Open(context, false);
    }

    //Open the purchase screen. I'll recommwnd to munipulate the screen by script to fit to a
    //particular screen environment. Note that this is a temp implementation.
    public void Open(PurchaseWindowContext context = null, bool immediately = false)
    {
        // Both conditions are required: the store must be Online and the prefab must be loaded. If
        // either is missing, a retry overlay is shown and nothing is instantiated.
        if (PurchasingManager.Instance.CurrentState != PurchasingState.Online || purchaseScreenPrefab == null)
        {
            OverlayController.Instance.ShowOverlay(
                OverlayType.Standard,
                "Purchasing not ready yet",
                "Waiting for the app store...",
                "One moment, we are preparing the store for you.",
                string.Empty,
                "TRY AGAIN", string.Empty,
                true,
                null,
                null,
                OverlayController.Instance.Dismiss,
                () =>
                {
                    OverlayController.Instance.Dismiss(); 
                    // The retry goes through the single-argument overload, so it always presents
                    // with animation, even if the first call asked for immediately.
                    Open(context);
                }
            );

            Debug.Log("Purchasing not ready yet");
            return;
        }

        // The view is parented without keeping its world position and reset to unit scale so it
        // fits inside targetRect.
        view = Instantiate(purchaseScreenPrefab);
        view.transform.SetParent(targetRect, false);
        view.transform.localScale = new Vector3(1f,1f, 1f);
        // The prefab must contain a child named RestorePurchases, because Find returning null
        // would make this line throw.
        view.transform.Find("RestorePurchases").gameObject.SetActive(false);

        // If the prefab has no IPurchaseScreen component, the view stays instantiated but is
        // neither wired nor presented.
        purchaseScreen = (IPurchaseScreen) view.GetComponent(typeof(IPurchaseScreen));
        if (purchaseScreen != null)
        {
            // The screen sends purchases, restores, closing and analytics back through this
            // Controller reference.
            purchaseScreen.Controller = this;

            ConnectListeners();

            Debug.Log(purchaseScreen.GetType().ToString());
            // set the default text asset.
            Dictionary<string, string> textAssets = new Dictionary<string, string>();
            // The screen receives its own dictionary, filled from the config pairs, rather than
            // the config's collection.
            foreach (var item in AppConfig.MonetizationOption.PurchaseScreenConfig.textAssets)
            {
                textAssets.Add(item.Key, item.Value);
            }

            purchaseScreen.TextAssets = textAssets;

            // initialize with default product to display.
            List<IProduct> initialProducts = new List<IProduct>();

            // Config stores product ids, and each is resolved through the purchasing manager. Ids
            // the store does not know are logged and skipped, so the screen may get fewer products
            // than configured.
            foreach (var item in AppConfig.MonetizationOption.PurchaseScreenConfig.availableProducts)
            {
                var product = PurchasingManager.ProductForId(item);
                if (product != null)
                    initialProducts.Add(product);
                else
                {
                    // The conflict between store and remote config happened
                    Debug.LogError("WE ARE F*CKED STORE AND REMOTE CONFIG CONFLICTS");
                }
            }
            // Assigning Products makes BasicPurchaseScreen fill its button texts right away,
            // before Context is set.
            purchaseScreen.Products = initialProducts;
            purchaseScreen.Context = context;

            if (immediately)
            {
                navigationController.PresentViewImmediate(view.GetComponent<Peldevio.View>());
            }
            else
                navigationController.PresentViewAnimated(view.GetComponent<Peldevio.View>());

            // Every component under targetRect that has a DoLocalize method, such as
            // PurchaseScreenLocalizedTextLoader, refreshes its text; objects without one are
            // ignored.
            targetRect.BroadcastMessage("DoLocalize", true, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void ReportPurchaseAnalytics(string purchaseEvent, Dictionary<string, object> parameters)
    {
        // The current online state is added to the caller's dictionary. The key must not already
        // be present, because Add throws on a duplicate.
        parameters.Add("purchasing_available", PurchasingManager.Instance.CurrentState == PurchasingState.Online);
        Peldevio.Remoting.RemotingManager.Analytics.Track(purchaseEvent, parameters);
    }

    //what to do when the purchase is succeeded. (inspired by PurchaseManager.cs)
    public void PurchaseSucceeded(IPurchase purchase, IProduct product)
    {
        if (!this.isPurchaseSucceededOverlayShowing)
        {
            this.isPurchaseSucceededOverlayShowing = true;
            OverlayController.Instance.ShowOverlay(
                OverlayType.Standard, "purchase succeeded", "YOU'RE IN!",
                "Your subscription is now active. Go on and start playing!",
                string.Empty,
                "OK",
                string.Empty,
                true,
                null,
                null,
                OverlayController.Instance.Dismiss,
                () =>
                {
                    // Confirming clears the flag and closes the whole purchase screen; Close also
                    // dismisses this overlay.
                    this.isPurchaseSucceededOverlayShowing = false;
                    Close();
                }
            );
        }

        if (purchaseScreen != null)
        {
            purchaseScreen.PurchaseSucceeded(purchase, product);
        }
    }

    void ShowSucceededOverlay()
    {
        if (!this.isPurchaseSucceededOverlayShowing)
        {
            this.isPurchaseSucceededOverlayShowing = true;
            OverlayController.Instance.ShowOverlay(
                OverlayType.Standard, "purchase succeeded", "YOU'RE IN!",
                "Your subscription is now active. Go on and start playing!",
                string.Empty,
                "OK",
                string.Empty,
                true,
                null,
                null,
                OverlayController.Instance.Dismiss,
                () =>
                {
                    // Confirming drops all OnPurchasingSucceeded listeners, including this method,
                    // so ConnectRestoreListeners must run again before the next success.
                    if (PurchasingManager.OnPurchasingSucceeded != null)
                    {
                        PurchasingManager.OnPurchasingSucceeded.RemoveAllListeners();
                    }
                    OverlayController.Instance.Dismiss();
                    this.isPurchaseSucceededOverlayShowing = false;
                }
            );
        }
    }

    //what to do when the purchase is failed. (inspired by PurchaseManager.cs)
    public void PurchaseFailed(IProduct product, PurchasingError error)
    {

        // UserCancelled gets a softer title and message, and every other error uses the generic
        // failure text.
        OverlayController.Instance.ShowOverlay(
            OverlayType.Standard, 
            string.Empty, 
            error == PurchasingError.UserCancelled ? "Purchase canceled" : "Oops! Purchase failed",
            error == PurchasingError.UserCancelled ? "You can always come back if you change your mind" : "Please try again in a few moments. If the issue persists, reboot the app before attempting again. Please note that you cannot restore an Android subscription on an iOS device. ",
            string.Empty,
            "TRY AGAIN",
            string.Empty,
            true,
            null,
            null,
            OverlayController.Instance.Dismiss,
            () =>
            {
                // The retry starts a new purchase of the same product before dismissing the
                // overlay.
                Purchase(product.StoreId);
                OverlayController.Instance.Dismiss();
            }
        );

        if (purchaseScreen != null)
        {
            purchaseScreen.PurchaseFailed(product, error);
        }
    }

    /// <summary>
    /// A successful restore shows no overlay here; only the screen is told, so it can bring its
    /// buttons back.
    /// </summary>
    public void RestorePurchasesSucceeded()
    {
		if (purchaseScreen != null)
        {
            purchaseScreen.RestorePurchasesSucceeded();
        }
    }

    public void RestorePurchasesFailed()
    {
        OverlayController.Instance.ShowOverlay(
            OverlayType.Standard, string.Empty, "RESTORE PURCHASE FAILED",
            "Please try again in a few moments. If the issue persists, reboot the app before attempting again.",
            string.Empty,
            "TRY AGAIN",
            string.Empty,
            true,
            null,
            null,
            OverlayController.Instance.Dismiss,
            () =>
            {
                // The retry starts the restore again, and the overlay is dismissed afterwards.
                RestorePurchases();
                OverlayController.Instance.Dismiss();
            }
        );

        if (purchaseScreen != null)
        {
            purchaseScreen.RestorePurchasesFailed();
        }
    }

    //asking the controller to close the window
    public void Close()
    {
        // Listeners are removed first so that no store callback reaches the screen while it is
        // dismissed. The view must already exist from Open, or GetComponent on null throws.
        DisconnectListeners();
        OverlayController.Instance.Dismiss();
        // Dismiss native modal
        navigationController.DismissViewAnimated(view.GetComponent<Peldevio.View>());
    }

    public void DestroyOverlay()
    {
        // Destroy with a 0.01 second delay removes the view shortly afterwards rather than during
        // the current call.
        Destroy(view, 0.01f);
    }
}
