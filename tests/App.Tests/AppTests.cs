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
}
