using System;
using System.Collections.Generic;
using System.Reflection;
using KiiCorp.Cloud.Storage;
using Peldevio.Monetization;
using Peldevio.Monetization.Internal;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

// Access, branding and purchase screens over the app's own premium and guitar-code state.
[Collection("Engine")]
public class StoreTests
{
    class Subscription : IAutorenewableProduct
    {
        public string Identifier { get; set; }
        public string StoreId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string PriceString { get; set; }
        public decimal Price { get; set; }
        public string Currency { get; set; }
        public bool Enabled { get; set; }
        public bool AvailableToPurchase { get; set; }
        public bool HasReceipt { get; set; }
        public SubscriptionPeriod Period { get; set; }
    }

    // A fresh engine with the scene's AppSettings, no premium, no trial and no guitar code; the start's sign-in function
    // no longer registered.
    static void Fresh()
    {
        Host.Reset();
        Firebase.Functions.FirebaseFunctions.DefaultInstance.Register(Firebase.Functions.SignIn.GetTokenName, null);
        var settings = new GameObject("AppSettings");
        settings.AddComponent<AppSettings>();
        settings.transform.SetParent(new GameObject("Managers").transform);
        PlayerProfile.onPremiumStatusChanged = null;
        GuitarCodeManager.GuitarCodeCode = string.Empty;
        GuitarCodeManager.GuitarCodeIssuer = string.Empty;
        BrandingManager.ClearBranding();
        AccessManager.ClearPremium();
        AccessManager.ClearTrial();
    }

    // Builds a component inactive, fills its fields as the scene would, then wakes it.
    static T Build<T>(Action<T> fill) where T : MonoBehaviour
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        var component = go.AddComponent<T>();
        fill(component);
        go.SetActive(true);
        Host.Frame();
        return component;
    }

    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    [Fact]
    public void VipTimeIndicatorShowsTheDaysLeftOfABrandedCodeTrialAndFullAccessForASubscription()
    {
        Fresh();
        var indicator = Build<VipTimeIndicator>(v => v.vipTimeText = v.gameObject.AddComponent<Text>());
        GuitarCodeManager.Update(new Dictionary<string, object> { { "GUITARCODE_CODE", "SHOP-1" }, { "GUITARCODE_ISSUER", "GuitarShop" } });
        BrandingManager.EnableBranding(30f);

        AccessManager.EnablePremium(2.8f);
        Assert.Equal("<size=24>TRIAL\n3 DAYS</size>", indicator.vipTimeText.text);
        AccessManager.ClearPremium();
        AccessManager.EnablePremium(365f, true);
        Assert.Equal("FULL\nACCESS", indicator.vipTimeText.text);
        Fresh();
    }

    [Fact]
    public void DisableIfPremiumHidesItsObjectWhilePremiumLasts()
    {
        Fresh();
        var offer = Build<DisableIfPremium>(d => { });
        Assert.True(offer.gameObject.activeSelf);
        AccessManager.EnablePremium(5f);
        Assert.False(offer.gameObject.activeSelf);
        AccessManager.ClearPremium();
        Assert.True(offer.gameObject.activeSelf);
    }

    [Fact]
    public void VipBannerCountsTheFreeTrialsDaysAndHidesForPaidAccess()
    {
        Fresh();
        var banner = Build<GetVipBanner>(b =>
        {
            b.textBar = b.gameObject.AddComponent<Text>();
            b.onScalingRequirementChanged = new UnityEvent();
        });
        Assert.Equal(ABTestUtils.TestGroup.A, ABTestUtils.Instance.CurrentTestGroup);
        Assert.True(banner.gameObject.activeSelf);

        AccessManager.IsOnFreeTrial = true;
        AccessManager.EnablePremium(6.7f);
        Assert.Equal("7 Days Left", banner.textBar.text);
        Assert.True(banner.gameObject.activeSelf);

        AccessManager.ClearPremium();
        Assert.True(banner.gameObject.activeSelf);
        AccessManager.EnablePremium(30f, true);
        Assert.False(banner.gameObject.activeSelf);
        Fresh();
    }

    [Fact]
    public void BrandingVisibilitySwapsTheIssuersObjectsWhileBrandedAndRestoresThemOnExit()
    {
        Fresh();
        GuitarCodeManager.Update(new Dictionary<string, object> { { "GUITARCODE_CODE", "SHOP-1" }, { "GUITARCODE_ISSUER", "GuitarShop" } });
        BrandingManager.EnableBranding(10f);
        var logo = new GameObject("Logo");
        var stock = new GameObject("Stock");
        var visibility = Build<BrandingVisibility>(b =>
        {
            b.issuers = new List<string> { "GuitarShop" };
            b.show = new[] { new BrandingVisibility.Item { target = logo } };
            b.hide = new[] { new BrandingVisibility.Item { target = stock } };
        });
        Assert.True(logo.activeSelf);
        Assert.False(stock.activeSelf);

        visibility.gameObject.SetActive(false);
        Assert.False(logo.activeSelf);
        Assert.True(stock.activeSelf);
        Fresh();
    }

    [Fact]
    public void IntroPurchaseScreenLabelsBothPeriodsAndRoundsTheYearlySavingToTens()
    {
        Fresh();
        var screen = Build<IntroPurchaseScreen>(s =>
        {
            s.purchaseButtons = new[] { s.gameObject.AddComponent<Text>(), s.gameObject.AddComponent<Text>() };
            s.discount = new[] { new GameObject("Discount").AddComponent<Text>() };
            Set(s, "yearlyTag", new GameObject("Yearly").AddComponent<Text>());
            Set(s, "monthlyTag", new GameObject("Monthly").AddComponent<Text>());
        });
        screen.Products = new List<IProduct>
        {
            new Subscription { PriceString = "$4.99", Price = 4.99m, Period = SubscriptionPeriod.Monthly },
            new Subscription { PriceString = "$29.99", Price = 29.99m, Period = SubscriptionPeriod.Yearly },
        };
        Assert.Equal("-50%", screen.discount[0].text);
        Assert.Equal("$29.99 / year", GameObject.Find("Yearly").GetComponent<Text>().text);
        Assert.Equal("$4.99 / month", GameObject.Find("Monthly").GetComponent<Text>().text);
    }

    [Fact]
    public void BackendSyncSendsTheSignedInUsersToken()
    {
        Fresh();
        string root = Loopback.FreeUrl();
        var server = new System.Net.HttpListener();
        server.Prefixes.Add(root);
        server.Start();
        string query = null;
        var serving = System.Threading.Tasks.Task.Run(() =>
        {
            var context = server.GetContext();
            query = context.Request.Url.Query;
            byte[] body = System.Text.Encoding.UTF8.GetBytes("[]");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        });
        string saved = UserManager.userBackendToken;
        try
        {
            AppSettings.Instance().guitarDataBackendUrl = root + "api";
            UserManager.userBackendToken = "token-7";
            bool? ok = null;
            BackendManager.Instance().GetSkillProgresses((success, response, progresses) => ok = success);
            Assert.True(Host.RunUntil(() => { System.Threading.Thread.Sleep(1); return ok != null; }, 60f));
            Assert.True(ok);
            Assert.Equal("?access_token=token-7", query);
        }
        finally
        {
            UserManager.userBackendToken = saved;
            server.Stop();
            serving.Wait(5000);
        }
    }

    [Fact]
    public void LaunchLoadsTheMonetizationOptionFromTheRemoteConfigDefaults()
    {
        Relaunch("store-" + Guid.NewGuid().ToString("N"));

        var option = Modules.Config.AppConfig.MonetizationOption;
        Assert.Equal(Peldevio.Config.OptionSource.Local, option.Source);
        Assert.False(option.CTAButtonVisibilityInPlayerScreen);
        Assert.Equal(IntroModel.IntroScreenVariant.controlGroup, option.IntroScreenConfig.TestGroup);
        Assert.Equal("default", option.PurchaseScreenConfig.assetBundle);
        Assert.Equal(Modules.Config.AppConfig.DefaultMonetizationOption.PurchaseScreenConfig.availableProducts, option.PurchaseScreenConfig.availableProducts);
        Assert.Equal("default", Modules.Config.AppConfig.LaunchOption.Section);
        Fresh();
    }

    const string Yearly = "store.1yearsubscription";
    static int inventoryVersion;

    // Launches the app as the start does on a device whose free trial is used, with an inventory of one yearly
    // subscription in cloud storage, then brings the machine online (a local server answers the connectivity check), so
    // that the remoting manager begins its connectors and the purchasing connector starts the store.
    static System.Net.HttpListener LaunchOnline(string kiiUser)
    {
        string temp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "store-" + Guid.NewGuid().ToString("N"));
        string products = System.IO.Path.Combine(temp, "storage", "AppResources", "Products");
        System.IO.Directory.CreateDirectory(products);
        string name = (string)typeof(PurchasingInventoryProvider).GetField("FirebaseCodeProductFilename", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        System.IO.File.WriteAllText(System.IO.Path.Combine(products, name),
            "{\"version\":" + ++inventoryVersion + ",\"products\":[{\"id\":\"" + Yearly + "\",\"storeId\":\"" + Yearly + "\",\"type\":\"AutoRenewable\"}]}");
        Environment.SetEnvironmentVariable("FIREBASE_STORAGE_PATH", System.IO.Path.Combine(temp, "storage"));
        Firebase.Functions.FirebaseFunctions.DefaultInstance.Register("authentication_getToken", data => new Dictionary<object, object> { { "token", "t" } });
        Relaunch(kiiUser, () =>
        {
            var held = KiiUser.CurrentUser.Bucket("NoHassleDevIdsIOS").NewKiiObject();
            held["devID"] = BackendStoreManager.DeviceID;
            held.SaveAllFields(true, (o, e) => Assert.Null(e));
        });

        string root = Loopback.FreeUrl();
        var server = new System.Net.HttpListener();
        server.Prefixes.Add(root);
        server.Start();
        System.Threading.Tasks.Task.Run(() =>
        {
            while (server.IsListening)
            {
                var context = server.GetContext();
                byte[] body = System.Text.Encoding.UTF8.GetBytes("{\"started\":true}");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        });
        Set(UnityEngine.Object.FindObjectOfType<Peldevio.Remoting.Utility.Connectivity>(), "url", root);
        Assert.True(Host.RunUntil(() => { System.Threading.Thread.Sleep(5); return PurchasingManager.Instance.CurrentState != PurchasingState.Initializing; }, 60f), "store not begun");
        Environment.SetEnvironmentVariable("FIREBASE_STORAGE_PATH", null);
        Firebase.Functions.FirebaseFunctions.DefaultInstance.Register("authentication_getToken", null);
        return server;
    }

    // A new process: the backend store's queued updates and fetches, kept in memory, are gone.
    internal static void ForgetBackendQueues()
    {
        foreach (var name in new[] { "bucketToUpdate", "bucketToFetch" })
            ((System.Collections.IDictionary)typeof(BackendStoreManager).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
    }

    // Launches the app anew as on a fresh device (the Kii stand-in keeps its accounts for the process) up to the entry screen.
    static void Relaunch(string kiiUser, Action onKii = null, GuitarDataBackend backend = null)
    {
        LaunchTests.FreshDevice(kiiUser, backend);
        KiiUser.LogIn(kiiUser, "launch", (u, e) => onKii?.Invoke());
        UnityEngine.SceneManagement.SceneManager.LoadScene(Program.LoadingSceneIndex);
        Assert.True(Host.RunUntil(() => Program.EntryScreen != null && Program.EntryScreen.activeInHierarchy, 60f), "entry screen not reached");
    }

    [Fact]
    public void UnpaidStoreReportsUnavailableFailsAPurchaseAndEndsARestore()
    {
        var server = LaunchOnline("store-unpaid-" + Guid.NewGuid().ToString("N"));
        server.Stop();
        Assert.Equal(PurchasingState.Unavailable, PurchasingManager.Instance.CurrentState);
        var overlays = new GameObject("Overlays").AddComponent<OverlayController>();
        Set(overlays, "prefabs", new List<GameObject> { WidgetsTests.StandardOverlayPrefab() });
        Build<PurchaseScreenController>(c => { }).Open(null, false);
        Assert.Equal("Waiting for the app store...", overlays.GetComponentInChildren<StandardOverlay>().Title.text);

        PurchasingError? failed = null;
        bool restoreFailed = false;
        PurchasingManager.OnPurchaseProcessingFailed.AddListener((product, error) => failed = error);
        PurchasingManager.OnPurchaseRestoredFailed.AddListener(() => restoreFailed = true);
        PurchasingManager.Purchase(Yearly);
        Assert.Equal(PurchasingError.PurchasingUnavailable, failed);
        Assert.False(PlayerProfile.isPremium);
        PurchasingManager.RestorePurchases();
        Assert.True(restoreFailed);
        Fresh();
    }

    [Fact]
    public void PaidStoreSubscriptionUnlocksPremiumForItsDaysAndTheNextLaunchReadsItBackFromKii()
    {
        string user = "store-paid-" + Guid.NewGuid().ToString("N");
        PaidStoreController.Open(GooglePlay.Name);
        System.Net.HttpListener server;
        try { server = LaunchOnline(user); }
        finally { PaidStoreController.Close(); }
        server.Stop();
        Assert.Equal(PurchasingState.Online, PurchasingManager.Instance.CurrentState);
        var banner = Build<GetVipBanner>(b => { b.textBar = b.gameObject.AddComponent<Text>(); b.onScalingRequirementChanged = new UnityEvent(); });
        Assert.True(banner.gameObject.activeSelf);

        bool restored = false;
        PurchasingManager.OnRestoreProcessingSucceeded.AddListener(() => restored = true);
        PurchasingManager.Purchase(Yearly);
        Assert.True(AccessManager.IsSubscription);
        Assert.InRange(AccessManager.DaysToExpiration, 364.9f, 365f);
        Assert.False(banner.gameObject.activeSelf);
        PurchasingManager.RestorePurchases();
        Assert.True(restored);
        string end = (string)AccessManager.Data["premium_end"];
        var bucket = KiiUser.CurrentUser.Bucket("PremiumData");
        var byDevice = new KiiQuery(KiiClause.Equals("devID", BackendStoreManager.DeviceID));
        Assert.True(Host.RunUntil(() =>
        {
            string stored = null;
            bucket.Query(byDevice, (result, e) => stored = result.Count > 0 && result[0].Has("premium_end") ? (string)result[0]["premium_end"] : null);
            return stored == end;
        }, 10f), "premium not written to Kii");

        Relaunch(user);
        Assert.True(Host.RunUntil(() => PlayerProfile.isPremium, 10f), "premium not read back");
        Assert.InRange(AccessManager.DaysToExpiration, 364.9f, 365f);
        Fresh();
    }

    // Launches the start online on a fresh device (granted its free trial), with a paid store account or the unpaid store,
    // until the launch is done and the code products are read from the shipped cloud storage.
    static GuitarDataBackend LaunchStart(string kiiUser, bool paid)
    {
        var backend = new GuitarDataBackend();
        if (paid) PaidStoreController.Open(GooglePlay.Name);
        try
        {
            Relaunch(kiiUser, null, backend);
            Assert.True(Program.Run(() => Program.OnlineLaunchDone && AppSettings.Instance().codeProducts?.Length > 0, 60f), "online launch not done");
        }
        finally { PaidStoreController.Close(); }
        return backend;
    }

    [Fact]
    public void PartnerOfferOkBuysTheCodesProductFailingOnTheUnpaidStoreAndCongratulatingOnAPaidOne()
    {
        foreach (bool paid in new[] { false, true })
        {
            using var backend = LaunchStart("store-offer-" + Guid.NewGuid().ToString("N"), paid);
            GuitarCodeManager.GuitarCodeCode = "PARTNER-1";
            var congrats = new GameObject("Congratulations");
            congrats.SetActive(false);
            var view = Build<SubscribeView>(v =>
            {
                v.content = new GameObject("Content");
                v.processingText = new GameObject("Processing");
                v.guitarCodePopup = new GameObject("Popup");
                v.brandedLogo = new GameObject("Logo", typeof(Image));
                v.brandedBackground = new GameObject("Background", typeof(Image));
                v.congratulationsView = congrats.AddComponent<Congratulations>();
                v.congratulationsView.congratzLabelTitle = congrats.AddComponent<Text>();
                v.congratulationsView.congratzLabelBody = congrats.AddComponent<Text>();
                v.congratulationsView.brandedLogo = v.brandedLogo;
                v.congratulationsView.brandedBackground = v.brandedBackground;
            });
            view.OkPressed();
            Assert.Equal(!paid, view.gameObject.activeSelf && view.content.activeSelf && !view.processingText.activeSelf);
            Assert.Equal(paid, congrats.activeSelf && view.congratulationsView.congratzLabelBody.text.Contains("30 days"));
        }
        Fresh();
    }

    [Fact]
    public void SubscriptionDeliveredDuringTheFreeTrialEndsItAndHidesTheBannersDays()
    {
        using var backend = LaunchStart("store-trial-" + Guid.NewGuid().ToString("N"), true);
        var banner = Build<GetVipBanner>(b => { b.textBar = b.gameObject.AddComponent<Text>(); b.onScalingRequirementChanged = new UnityEvent(); });
        Assert.EndsWith("Days Left", banner.textBar.text);
        PurchasingManager.Purchase(AppSettings.iOS.productIdYearly);
        Assert.False(AccessManager.IsOnFreeTrial);
        Assert.False(banner.gameObject.activeSelf);
        Fresh();
    }

    [Fact]
    public void RestoreButtonComesBackWhenTheRestoreEnds()
    {
        using var backend = LaunchStart("store-restore-" + Guid.NewGuid().ToString("N"), false);
        var tab = Build<RestorePurchasesTab>(t => { t.restorePurchasesButton = t.gameObject.AddComponent<Button>(); t.restorePurchasesText = t.gameObject.AddComponent<Text>(); });
        tab.IndicateWorkingOnRestore();
        tab.RestorePurchasesPressed();
        Assert.True(tab.restorePurchasesButton.interactable);
        Assert.Equal("RESTORE PURCHASES", tab.restorePurchasesText.text);
        Fresh();
    }

    class Listener : IStoreListener
    {
        public IStoreController Controller;
        public IExtensionProvider Extensions;
        public Product Bought;
        public void OnInitialized(IStoreController c, IExtensionProvider e) { Controller = c; Extensions = e; }
        public void OnInitializeFailed(InitializationFailureReason error) { }
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) { Bought = e.purchasedProduct; return PurchaseProcessingResult.Complete; }
        public void OnPurchaseFailed(Product i, PurchaseFailureReason p) { }
    }

    // A paid account on the given store (set by this test alone) that lists one product.
    static Listener PaidStore(string store, string id, ProductType type)
    {
        var listener = new Listener();
        PaidStoreController.Open(store);
        UnityPurchasing.Initialize(listener, ConfigurationBuilder.Instance(StandardPurchasingModule.Instance()).AddProduct(id, type));
        PaidStoreController.Close();
        return listener;
    }

    [Fact]
    public void GoogleSubscriptionReceiptOfAProductWithoutStoreReceiptGivesAStoreBuildPurchaseRunningItsPeriod()
    {
        var store = PaidStore(GooglePlay.Name, Yearly, ProductType.Subscription);
        var handler = new GooglePlayHandler();
        handler.Begin(store.Controller, store.Extensions);
        var bought = new DateTime(2026, 3, 1);
        var purchase = (LegacyGooglePlaySubscriptionPurchase)handler.PurchaseForReceipt(
            new GooglePlayReceipt(Yearly, "GPA.1", "app", "token", bought, GooglePurchaseState.Purchased));
        Assert.Equal(bought.AddDays(365), purchase.ExpirationDate);
        Assert.False(purchase.IsSandbox);
    }

    [Fact]
    public void AppleReceiptGivesThePurchaseOfTheProductItNames()
    {
        var store = PaidStore(AppleAppStore.Name, "store.songpack", ProductType.NonConsumable);
        var handler = new AppleAppStoreHandler();
        handler.Begin(store.Controller, store.Extensions);
        store.Controller.InitiatePurchase("store.songpack");
        var receipt = new CrossPlatformValidator(null, null, Application.identifier).Validate(store.Bought.receipt)[0];
        var purchase = handler.PurchaseForReceipt(receipt);
        Assert.IsType<NonConsumablePurchase>(purchase);
        Assert.Equal("store.songpack", purchase.ProductId);
    }
}
