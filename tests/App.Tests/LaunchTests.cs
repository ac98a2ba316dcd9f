using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using KiiCorp.Cloud.Storage;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Engine")]
public class LaunchTests
{
    // A fresh device: empty storage, its own Kii account, the app's singletons not yet made; the start's scenes
    // registered, online with a backend; the store knows no inventory yet.
    internal static void FreshDevice(string kiiUser, GuitarDataBackend backend = null)
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "launch-" + Guid.NewGuid().ToString("N")));
        Host.Reset();
        AppTests.EnsureAppSettings();
        AccessManager.ClearPremium();
        AccessManager.ClearTrial();
        Host.Reset();
        StoreTests.ForgetBackendQueues();
        KiiUser.LogOut();
        Program.KiiUser = kiiUser;
        foreach (var (type, field) in new[] { (typeof(GuitarDiaryManager), "_manager"), (typeof(Peldevio.Remoting.RemotingManager), "instance"), (typeof(Peldevio.Remoting.Utility.Connectivity), "instance"), (typeof(Peldevio.Monetization.PurchasingInventoryProvider), "currentInventory") })
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Peldevio.Remoting.Utility.Connectivity.onConnectivityChanged = null;
        UserManager.userBackendToken = string.Empty;
        Program.UseAppData();
        Program.Register(backend);
    }

    static void RunLaunch()
    {
        SceneManager.LoadScene(Program.LoadingSceneIndex);
        Assert.True(Host.RunUntil(() => Program.EntryScreen != null && Program.EntryScreen.activeInHierarchy, 60f), "entry screen not reached");
        Assert.True(Host.RunUntil(() => AccessManager.HasUsedFreeTrial, 10f), "free trial not checked");
    }

    [Fact]
    public void LaunchReachesTheEntryScreenOnlineAndGrantsAFreshDeviceItsTrial()
    {
        using var backend = new GuitarDataBackend();
        FreshDevice("launch-fresh-" + Guid.NewGuid().ToString("N"), backend);
        RunLaunch();
        Assert.True(Program.Run(() => Program.OnlineLaunchDone, 30f), "online launch not done: remoting " + Peldevio.Remoting.RemotingManager.CurrentState);
        Assert.True(Time.time > 15f, "launched before the remote config timeout");
        Host.Frame();
        Assert.True(Program.EntryScreen.transform.Find("default").gameObject.activeSelf);
        Assert.True(AccessManager.IsOnFreeTrial);
        Assert.True(PlayerProfile.isPremium);
        KiiUser.CurrentUser.Bucket(AppSettings.Instance().kiiFCNoHassleBucket).Query(new KiiQuery(KiiClause.Equals("devID", BackendStoreManager.DeviceID)),
            (result, e) => Assert.Single(result));
    }

    [Fact]
    public void LaunchGrantsNoTrialToADeviceTheNoHassleBucketHolds()
    {
        string user = "launch-held-" + Guid.NewGuid().ToString("N");
        FreshDevice(user);
        KiiUser.LogIn(user, "launch", (u, e) => Assert.Null(e));
        var held = KiiUser.CurrentUser.Bucket("NoHassleDevIdsIOS").NewKiiObject();
        held["devID"] = BackendStoreManager.DeviceID;
        held.SaveAllFields(true, (o, e) => Assert.Null(e));

        RunLaunch();
        Assert.False(AccessManager.IsOnFreeTrial);
        Assert.False(PlayerProfile.isPremium);
    }

    [Fact]
    public void LaunchToTheTunerSceneDoesNotWaitForRemoteConfig()
    {
        FreshDevice("launch-tuner-" + Guid.NewGuid().ToString("N"));
        PlayerProfile.SetProperty("default_loading_scene", LaunchSceneChooser.TunerSceneIndex);
        RunLaunch();
        Assert.True(Time.time < 15f, "waited for the remote config");
        Assert.Equal(LaunchSceneChooser.TunerSceneIndex, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void LaunchShowsTheKilledContentForAVersionKilledBefore()
    {
        FreshDevice("launch-killed-" + Guid.NewGuid().ToString("N"));
        PlayerPrefs.SetString("KillSwitchAppVersion", Application.version);
        RunLaunch();
        Assert.True(AppSettings.Instance().transform.parent.Find("KilledContent").gameObject.activeSelf);
    }

    [Fact]
    public void LaunchShowsTheKilledContentForAVersionOnTheServedList()
    {
        string folder = Path.Combine(Path.GetTempPath(), "killed-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "appversioninfo"), "# bundle platform version\nother.app android 1.0\n" + Application.identifier + "\tandroid\t" + Application.version + "\n");
        using var backend = new GuitarDataBackend(0, folder);
        FreshDevice("launch-listed-" + Guid.NewGuid().ToString("N"), backend);
        RunLaunch();
        Assert.True(Program.Run(() => AppSettings.Instance().transform.parent.Find("KilledContent").gameObject.activeSelf, 60f));
        Assert.Equal(Application.version, PlayerPrefs.GetString("KillSwitchAppVersion"));
    }

    [Fact]
    public void SongbookChosenAsTheLaunchSceneOpensAtTheNextStart()
    {
        FreshDevice("launch-songbook-" + Guid.NewGuid().ToString("N"));
        RunLaunch();
        new GameObject("LaunchSongbook", typeof(UnityEngine.UI.Toggle)).AddComponent<LaunchSceneChooser>().SettingChanged(true);
        float restart = Time.time;

        // The next start: the loading scene again, on the same device.
        Program.Register();
        RunLaunch();
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().buildIndex == LaunchSceneChooser.SongbookSceneIndex, 5f), "songbook not opened");
        Assert.True(Time.time - restart < 15f, "waited for the remote config");
    }
}
