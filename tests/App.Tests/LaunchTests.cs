using System;
using System.Collections.Generic;
using System.IO;
using KiiCorp.Cloud.Storage;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Engine")]
public class LaunchTests
{
    // A fresh device: empty storage, its own Kii account; the start's scenes registered.
    static void FreshDevice(string kiiUser)
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "launch-" + Guid.NewGuid().ToString("N")));
        Host.Reset();
        AccessManager.ClearPremium();
        AccessManager.ClearTrial();
        KiiUser.LogOut();
        Program.KiiUser = kiiUser;
        Program.UseAppData();
        // The next start: the loading scene again, on the same device.
        Program.Register();
    }

    static void RunLaunch()
    {
        SceneManager.LoadScene(Program.LoadingSceneIndex);
        Assert.True(Host.RunUntil(() => Program.EntryScreen != null && Program.EntryScreen.activeInHierarchy, 60f), "entry screen not reached");
        Assert.True(Host.RunUntil(() => AccessManager.HasUsedFreeTrial, 10f), "free trial not checked");
    }

    [Fact]
    public void LaunchReachesTheEntryScreenAndGrantsAFreshDeviceItsTrial()
    {
        FreshDevice("launch-fresh-" + Guid.NewGuid().ToString("N"));
        RunLaunch();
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
