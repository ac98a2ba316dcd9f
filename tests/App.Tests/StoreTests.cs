using System;
using System.Collections.Generic;
using System.Reflection;
using Peldevio.Monetization;
using UnityEngine;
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

    // A fresh engine with the scene's AppSettings, no premium, no trial and no guitar code.
    static void Fresh()
    {
        Host.Reset();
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
            Assert.True(Host.RunUntil(() => { System.Threading.Thread.Sleep(1); return ok != null; }, 10f));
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
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "store-" + Guid.NewGuid().ToString("N")));
        Fresh();
        KiiCorp.Cloud.Storage.KiiUser.LogOut();
        Program.KiiUser = "store-" + Guid.NewGuid().ToString("N");
        Program.UseAppData();
        Program.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene(Program.LoadingSceneIndex);
        Assert.True(Host.RunUntil(() => Program.EntryScreen != null && Program.EntryScreen.activeInHierarchy, 60f));

        var option = Modules.Config.AppConfig.MonetizationOption;
        Assert.Equal(Peldevio.Config.OptionSource.Local, option.Source);
        Assert.False(option.CTAButtonVisibilityInPlayerScreen);
        Assert.Equal(IntroModel.IntroScreenVariant.controlGroup, option.IntroScreenConfig.TestGroup);
        Assert.Equal("default", option.PurchaseScreenConfig.assetBundle);
        Assert.Equal(Modules.Config.AppConfig.DefaultMonetizationOption.PurchaseScreenConfig.availableProducts, option.PurchaseScreenConfig.availableProducts);
        Assert.Equal("default", Modules.Config.AppConfig.LaunchOption.Section);
        Fresh();
    }
}
