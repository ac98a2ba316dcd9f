using System;
using System.Threading;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in (PlayerPrefs, frame loop) is single-threaded like Unity's main thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

[Collection("Engine")]
public class AppTests
{
    [Fact]
    public void TimeUtilsRoundTripsTimestampsThroughLocalTime()
    {
        var date = new DateTime(2024, 3, 1, 12, 30, 15, DateTimeKind.Local);
        double stamp = TimeUtils.DateTimeToUnixTimeStamp(date);
        Assert.Equal(date, TimeUtils.UnixTimeStampToDateTime(stamp));
        Assert.Equal(new DateTime(1970, 1, 1, 0, 1, 30, 500, DateTimeKind.Utc).ToLocalTime(), TimeUtils.UnixTimeStampToDateTime(90.5));
    }

    [Theory]
    [InlineData("player@example.com", true)]
    [InlineData("first.last@sub.example.org", true)]
    [InlineData("no-at-sign.example.com", false)]
    [InlineData("double..dot@example.com", false)]
    [InlineData("", false)]
    public void EmailValidatorAcceptsOnlyWellFormedAddresses(string email, bool valid)
    {
        Assert.Equal(valid, new EmailValidator().IsValidEmail(email));
    }

    [Fact]
    public void ChordProgressionFilterGivesTheChordsThatMayFollow()
    {
        var next = ChordProgressionFilter.GetFilteredChords("C7");
        Assert.Equal(new[] { "C", "F", "G7" }, next.ToArray());
        Assert.DoesNotContain("C7", next);
    }

    [Fact]
    public void ChordProgressionFilterListsEachFollowingChordOnce()
    {
        var next = ChordProgressionFilter.GetFilteredChords("A");
        Assert.Equal(next.Count, new System.Collections.Generic.HashSet<string>(next).Count);
        Assert.Null(ChordProgressionFilter.GetFilteredChords("H"));
    }

    [Fact]
    public void OnboardingCompletionIsRememberedUntilReset()
    {
        Onboard.Reset();
        Onboard.MarkIsBoarding();
        Assert.True(Onboard.isBoarding);
        Assert.False(Onboard.HasAlreadyOnboarded);

        Onboard.MarkBoardingComplete();
        Assert.False(Onboard.isBoarding);
        Assert.True(Onboard.HasAlreadyOnboarded);
        Assert.Equal(1, PlayerPrefs.GetInt("HasAlreadyBeenOnBoarded", 0));

        Onboard.Reset();
        Assert.False(Onboard.HasAlreadyOnboarded);
        Assert.Equal(1, Onboard.chordsToPlayPhase);
    }

    [Fact]
    public void TutorialPointShownOnceStaysShownAfterARestartBesideAPointWithoutATarget()
    {
        Host.Reset();
        var target = new GameObject("Songs tab");
        int shown = 0;
        void Launch()
        {
            var go = new GameObject("Tutorials");
            go.SetActive(false);
            var manager = go.AddComponent<TutorialManager>();
            manager.m_initialOnBoardPrompt = go.AddComponent<CloseDialog>();
            manager.m_initialOnBoardPrompt.m_objectsToDeactivate = new List<GameObject>();
            // A custom step (level above 5) waits for its target; the songs step shows the second time its tab appears.
            var custom = new TutorialManager.TutorialPoint { TutorialLevel = 6, TutorialID = "tutorial_custom_showTrial", timeToShow = 1, preStepAction = new UnityEngine.Events.UnityEvent(), postStepAction = new UnityEngine.Events.UnityEvent() };
            var songs = new TutorialManager.TutorialPoint { TutorialID = "tutorial_songs", stepType = TutorialManager.StepType.Hidden, timeToShow = 1, targetGameObject = target, preStepAction = new UnityEngine.Events.UnityEvent(), postStepAction = new UnityEngine.Events.UnityEvent() };
            songs.preStepAction.AddListener(() => shown++);
            manager.m_tutorialPoints = new List<TutorialManager.TutorialPoint> { custom, songs };
            go.SetActive(true);
            Host.RunUntil(() => false, 2f);
            UnityEngine.Object.Destroy(go);
            Host.Frame();
        }

        Launch();
        Assert.Equal(1, shown);
        Launch();
        Assert.Equal(1, shown);
    }

    [Fact]
    public void AESPlayerPrefsKeepsValuesEncrypted()
    {
        AESPlayerPrefs.SetString("test_token", "secret-token");
        AESPlayerPrefs.SetInt("test_plays", 15);
        AESPlayerPrefs.SetFloat("test_days", 4.5f);

        Assert.True(AESPlayerPrefs.Contains("test_token"));
        Assert.Equal("secret-token", AESPlayerPrefs.GetString("test_token"));
        Assert.Equal(15, AESPlayerPrefs.GetInt("test_plays"));
        Assert.Equal(4.5f, AESPlayerPrefs.GetFloat("test_days"));
        Assert.False(PlayerPrefs.HasKey("test_token"));
        Assert.DoesNotContain("secret", PlayerPrefs.GetString("aes_test_token"));
    }

    [Fact]
    public void AESPlayerPrefsTreatsMissingOrDamagedValuesAsAbsent()
    {
        Assert.Equal(string.Empty, AESPlayerPrefs.GetString("test_never_set"));
        Assert.Equal(7, AESPlayerPrefs.GetInt("test_never_set", 7));

        PlayerPrefs.SetString("aes_test_damaged", "not base64!");
        Assert.Equal("fallback", AESPlayerPrefs.GetString("test_damaged", "fallback"));
    }

    [Fact]
    public void GuitarDataCodeIsCreatedOnceAndKept()
    {
        string code = GuitarDataLogger.GetGuitarDataCode();
        Assert.True(Guid.TryParse(code, out _));
        Assert.Equal(code, GuitarDataLogger.GetGuitarDataCode());
    }

    [Fact]
    public void UnityThreadRunsQueuedActionsOnTheNextFrame()
    {
        UnityThread.Begin();
        int mainThread = Environment.CurrentManagedThreadId;
        int ranOn = -1;
        var worker = new Thread(() => UnityThread.ExecuteInUpdate(() => ranOn = Environment.CurrentManagedThreadId));
        worker.Start();
        worker.Join();

        Assert.Equal(-1, ranOn);
        Host.Frame();
        Assert.Equal(mainThread, ranOn);
    }
    [Fact]
    public void TabSwitcherShowsOneTabPressesItsButtonAndGoesBack()
    {
        var switcher = new GameObject("Tabs").AddComponent<TabSwitcher>();
        var items = new List<TabSwitcher.TabItem>();
        for (int i = 0; i < 3; i++)
        {
            var button = new GameObject("Button" + i).AddComponent<NaviButton>();
            button.gameObject.AddComponent<Image>();
            items.Add(new TabSwitcher.TabItem { TabButton = button, Tab = new GameObject("Tab" + i), AnalyticsName = "tab" + i, RunOnActivate = new UnityEngine.Events.UnityEvent() });
        }
        typeof(TabSwitcher).GetField("m_tabItems", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(switcher, items);
        int reported = -1;
        switcher.OnTabChanged.AddListener(tab => reported = tab);

        switcher.SwitchToTab(items[2].Tab);
        Assert.Equal(2, reported);
        Assert.True(items[2].Tab.activeSelf);
        Assert.False(items[0].Tab.activeSelf);
        Assert.Equal(items[2].TabButton.colors.pressedColor, items[2].TabButton.GetComponent<Image>().color);
        Assert.Equal(items[0].TabButton.colors.normalColor, items[0].TabButton.GetComponent<Image>().color);

        switcher.BackToPreviousTab();
        Assert.Equal(0, switcher.CurrentTab);
        Assert.True(items[0].Tab.activeSelf);
        Assert.False(items[2].Tab.activeSelf);
        UnityEngine.Object.DestroyImmediate(switcher.gameObject);
    }
    // AccessManager's store keeps its backend bucket name from the scene's AppSettings.
    internal static void EnsureAppSettings()
    {
        if (GameObject.Find("/Managers/AppSettings") == null)
        {
            var settings = new GameObject("AppSettings");
            settings.AddComponent<AppSettings>();
            settings.transform.SetParent(new GameObject("Managers").transform);
        }
    }

    [Fact]
    public void PremiumLastsUntilItsEndAndThenEndsTheFreeTrial()
    {
        EnsureAppSettings();
        bool? trialChanged = null;
        AccessManager.onIsOnFreeTrialChanged = on => trialChanged = on;

        AccessManager.IsOnFreeTrial = true;
        AccessManager.EnablePremium(4f, false);
        Assert.True(PlayerProfile.isPremium);
        Assert.False(AccessManager.IsSubscription);
        Assert.InRange(AccessManager.DaysToExpiration, 3.99f, 4f);

        AccessManager.PremiumEnd = DateTime.Now.AddMinutes(-1);
        AccessManager.UpdatePremiumStatus();
        Assert.False(PlayerProfile.isPremium);
        Assert.False(AccessManager.IsOnFreeTrial);
        Assert.False(trialChanged);
        Assert.Equal(0f, AccessManager.DaysToExpiration);
        AccessManager.onIsOnFreeTrialChanged = null;
    }

    [Fact]
    public void GuitarCodePremiumIsATrialThatCountsAsUsedOnceExpired()
    {
        EnsureAppSettings();
        GuitarCodeManager.GuitarCodeCode = "CODE-123";
        AccessManager.IsOnFreeTrial = false;
        AccessManager.HasUsedGuitarCodeTrial = false;
        AccessManager.EnablePremium(30f);
        Assert.True(AccessManager.IsOnGuitarCodeTrial);

        AccessManager.ClearPremium();
        Assert.False(PlayerProfile.isPremium);
        Assert.False(AccessManager.IsOnGuitarCodeTrial);
        Assert.True(AccessManager.HasUsedGuitarCodeTrial);

        AccessManager.EnablePremium(365f, true);
        Assert.False(AccessManager.IsOnGuitarCodeTrial);
        GuitarCodeManager.GuitarCodeCode = string.Empty;
        AccessManager.ClearPremium();
    }

    [Fact]
    public void BackendDataSetsPremiumIncludingTheLegacyFormat()
    {
        EnsureAppSettings();
        AccessManager.ClearPremium();
        AccessManager.Update(new Dictionary<string, object>
        {
            { "premium_end", TimeUtils.DateTimeToUnixTimeStamp(DateTime.Now.AddDays(2)).ToString(System.Globalization.CultureInfo.InvariantCulture) },
            { "is_subscription", true }
        });
        Assert.True(PlayerProfile.isPremium);
        Assert.True(AccessManager.IsSubscription);
        Assert.InRange(AccessManager.DaysToExpiration, 1.9f, 2f);

        AccessManager.Update(new Dictionary<string, object>
        {
            { "premium_start", DateTime.Now.AddDays(-10).ToString() },
            { "premium_days", 7.0 }
        });
        Assert.False(PlayerProfile.isPremium);
        Assert.False(AccessManager.IsSubscription);
    }
    [Fact]
    public void LocalDataKeepsTextFilesOfTheDevicesUser()
    {
        string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "app-tests-" + Guid.NewGuid());
        string previous = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
        try
        {
            EnsureAppSettings();
            Assert.False(LocalData.FileExists("diary.json"));
            Assert.True(LocalData.SaveTextToFile("diary.json", "{\"plays\":1}"));
            Assert.True(LocalData.AppendTextToFile("diary.json", "\n{\"plays\":2}"));
            Assert.True(LocalData.FileExists("diary.json"));
            Assert.Equal("{\"plays\":1}\n{\"plays\":2}", LocalData.LoadTextFromFile("diary.json"));
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(folder, "localStore", "diary.json_" + AccessManager.GuitarDataCode + "@mellevel.net")));

            Assert.True(LocalData.DeleteAllLocalFiles());
            Assert.False(LocalData.FileExists("diary.json"));
            Assert.Throws<System.IO.FileNotFoundException>(() => LocalData.LoadTextFromFile("diary.json"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", previous);
            System.IO.Directory.Delete(folder, true);
        }
    }
    [Fact]
    public void BackendLoginPostsEscapedCredentialsAndReadsTheToken()
    {
        EnsureAppSettings();
        string root = Loopback.FreeUrl();
        var server = new System.Net.HttpListener();
        server.Prefixes.Add(root);
        server.Start();
        var requests = new List<string>();
        var serving = System.Threading.Tasks.Task.Run(() =>
        {
            for (int i = 0; i < 2; i++)
            {
                var context = server.GetContext();
                using (var reader = new System.IO.StreamReader(context.Request.InputStream))
                    requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + context.Request.ContentType + " " + reader.ReadToEnd());
                context.Response.StatusCode = i == 0 ? 200 : 401;
                byte[] body = System.Text.Encoding.UTF8.GetBytes(i == 0 ? "{\"id\":\"token-1\",\"ttl\":1209600,\"userId\":\"u7\"}" : "{}");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        });
        try
        {
            AppSettings.Instance().guitarDataBackendUrl = root + "api";
            AccessToken token = null;
            BackendController.ServerResponse? first = null, second = null;
            BackendController.Instance().Login("jo\"e@example.com", "secret", (ok, response, result) => { first = response; token = result; });
            Assert.True(RunFramesUntil(() => first != null));
            BackendController.Instance().Login("jo@example.com", "wrong", (ok, response, result) => { second = ok ? (BackendController.ServerResponse?)null : response; });
            Assert.True(RunFramesUntil(() => second != null));

            Assert.Equal(BackendController.ServerResponse.OK, first);
            Assert.Equal("token-1", token.id);
            Assert.Equal("u7", token.userId);
            Assert.Equal(BackendController.ServerResponse.UNAUTHORIZED, second);
            Assert.StartsWith("POST /api/FCUsers/login application/json", requests[0]);
            Assert.EndsWith("{\"email\":\"jo\\\"e@example.com\",\"password\":\"secret\"}", requests[0]);
        }
        finally
        {
            server.Stop();
            serving.Wait(5000);
        }
    }
    [Fact]
    public void BrandingPeriodRunsFromRedeemUntilItsDaysPassAndConvertsTheOldFormat()
    {
        EnsureAppSettings();
        BrandingManager.EnableBranding(10f);
        Assert.True(BrandingManager.IsOnBrandedGuitarCodePeriod);
        BrandingManager.ClearBranding();
        Assert.False(BrandingManager.IsOnBrandedGuitarCodePeriod);

        AESPlayerPrefs.SetString("branding_start", DateTime.Now.AddDays(-2).ToString());
        AESPlayerPrefs.SetFloat("branding_days", 5f);
        BrandingManager.ConvertPersistentStore();
        Assert.True(BrandingManager.IsOnBrandedGuitarCodePeriod);
        Assert.InRange((BrandingManager.BrandingEnd - DateTime.Now).TotalDays, 2.9, 3.01);
        Assert.Equal(string.Empty, AESPlayerPrefs.GetString("branding_start"));
        BrandingManager.ClearBranding();
    }

    [Fact]
    public void GuitarCodeUsersAreBrandedUnlessTheCodeIsTheAppMakersOwn()
    {
        EnsureAppSettings();
        GuitarCodeManager.Update(new Dictionary<string, object> { { "GUITARCODE_CODE", "SHOP-1" }, { "GUITARCODE_ISSUER", "GuitarShop" } });
        Assert.True(GuitarCodeManager.IsBrandedCodeUser);
        GuitarCodeManager.GuitarCodeIssuer = "Mellevel";
        Assert.False(GuitarCodeManager.IsBrandedCodeUser);
        GuitarCodeManager.GuitarCodeCode = string.Empty;
        Assert.False(GuitarCodeManager.IsGuitarCodeUser);
        GuitarCodeManager.GuitarCodeIssuer = string.Empty;
    }

    // Web requests complete in real time, so frames are run with short real pauses.
    private static bool RunFramesUntil(Func<bool> done)
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && watch.Elapsed.TotalSeconds < 10)
        {
            Host.Frame();
            Thread.Sleep(5);
        }
        return done();
    }
}
