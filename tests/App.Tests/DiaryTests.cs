using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class DiaryTests : IDisposable
{
    readonly string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "diary-tests-" + Guid.NewGuid());
    readonly string previous = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");

    public DiaryTests()
    {
        Host.Reset();
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
        SetStatic(typeof(AppSettings), "_instance", null);
        SetStatic(typeof(BackendRequest), "_instance", null);
        UserManager.userBackendToken = null;
        var settings = new GameObject("AppSettings");
        settings.AddComponent<AppSettings>().useGuitarDataBackend = false;
        settings.transform.SetParent(new GameObject("Managers").transform);
    }

    public void Dispose()
    {
        SetStatic(typeof(GuitarDiaryManager), "_manager", null);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", previous);
        if (System.IO.Directory.Exists(folder)) System.IO.Directory.Delete(folder, true);
    }

    static void SetStatic(Type type, string name, object value)
    {
        type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
    }

    // A fresh start of the app: the diary is built again from the files on disk.
    static GuitarDiaryManager Restart()
    {
        SetStatic(typeof(GuitarDiaryManager), "_manager", null);
        return GuitarDiaryManager.Instance();
    }

    static void WriteDailyProgresses(params DailyProgress[] days)
    {
        var list = new JSONList { jsonList = LocalData.ConvertToJSONList<DailyProgress>(new List<DailyProgress>(days)) };
        LocalData.SaveTextToFile("DailyProgress", JsonUtility.ToJson(list));
    }

    static DailyProgress Day(DateTime date, int plays, bool reached)
    {
        return new DailyProgress { timestamp = TimeUtils.DateTimeToUnixTimeStamp(date), plays = plays, reached = reached };
    }

    [Fact]
    public void PlaysCountTowardsTheDailyGoalAndTheStreakRisesOnceADay()
    {
        var diary = Restart();
        diary.SetDailyGoal(2);
        diary.SongWasJustPlayed(new Song(), 30f);
        Assert.Equal(1, diary.GetPlaysForDate(DateTime.Now));
        Assert.False(diary.ReachedGoalOnDate(DateTime.Now));
        Assert.Equal(0, diary.GetCurrentStreak());

        diary.SongWasJustPlayed(new Song(), 30f);
        diary.SongWasJustPlayed(new Song(), 30f);
        Assert.True(diary.ReachedGoalOnDate(DateTime.Now));
        Assert.Equal(1, diary.GetCurrentStreak());

        diary = Restart();
        Assert.Equal(2, diary.GetDailyGoal());
        Assert.Equal(3, diary.GetPlaysForDate(DateTime.Now));
        Assert.Equal(0, diary.GetPlaysForDate(DateTime.Now.AddDays(-1)));
        Assert.Equal(1, diary.GetBestStreak());
    }

    [Fact]
    public void TheStreakGoesOnAfterAGoalReachedYesterdayAndStartsAgainAfterAMissedDay()
    {
        EnsureUserData(streak: 4, best: 6);
        WriteDailyProgresses(Day(DateTime.Now.AddDays(-1), 1, true));
        var diary = Restart();
        diary.SongWasJustPlayed(new Song(), 30f);
        Assert.Equal(5, diary.GetCurrentStreak());
        Assert.Equal(6, diary.GetBestStreak());

        EnsureUserData(streak: 6, best: 6);
        WriteDailyProgresses(Day(DateTime.Now.AddDays(-2), 1, true), Day(DateTime.Now.AddDays(-1), 0, false));
        diary = Restart();
        diary.SongWasJustPlayed(new Song(), 30f);
        Assert.Equal(1, diary.GetCurrentStreak());
        Assert.Equal(6, diary.GetBestStreak());
    }

    static void EnsureUserData(int streak, int best)
    {
        var data = new FCUserData { currentStreak = streak, bestStreak = best, lastStreakIncreaseTimestamp = TimeUtils.DateTimeToUnixTimeStamp(DateTime.Now.AddDays(-1)) };
        LocalData.SaveTextToFile("FCUserData", JsonUtility.ToJson(data));
    }

    [Fact]
    public void SyncSendsTheUsersTokenAndMergesTheBackendsDaysInDateOrder()
    {
        WriteDailyProgresses(Day(DateTime.Now, 1, true));
        var diary = Restart();
        var urls = new List<string>();
        string yesterday = JsonUtility.ToJson(Day(DateTime.Now.AddDays(-1), 5, true));
        var server = Serve(urls, url => url.Contains("/dailyProgresses?") ? "[" + yesterday + "]" : "[]");
        try
        {
            AppSettings.Instance().useGuitarDataBackend = true;
            UserManager.userBackendToken = "token-7";
            diary.SyncBackend();
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < 10 && !LocalData.LoadTextFromFile("DailyProgress").Contains("plays\\\":5"))
            {
                Host.Frame();
                Thread.Sleep(5);
            }
            AppSettings.Instance().useGuitarDataBackend = false;
            lock (urls) Assert.Contains(urls, u => u.Contains("/dailyProgresses?") && u.EndsWith("access_token=token-7"));

            diary = Restart();
            Assert.Equal(5, diary.GetPlaysForDate(DateTime.Now.AddDays(-1)));
            Assert.True(diary.ReachedGoalOnDate(DateTime.Now));
            diary.SongWasJustPlayed(new Song(), 30f);
            Assert.Equal(2, diary.GetPlaysForDate(DateTime.Now));
        }
        finally
        {
            server.Stop();
        }
    }

    // A backend on this machine that records each request's path and answers with the given body.
    static System.Net.HttpListener Serve(List<string> urls, Func<string, string> answer)
    {
        string root = Loopback.FreeUrl();
        var server = new System.Net.HttpListener();
        server.Prefixes.Add(root);
        server.Start();
        System.Threading.Tasks.Task.Run(() =>
        {
            try
            {
                while (true)
                {
                    var context = server.GetContext();
                    string url = context.Request.Url.PathAndQuery;
                    lock (urls) urls.Add(url);
                    string text = answer(url);
                    context.Response.StatusCode = text == null ? 204 : 200;
                    byte[] body = System.Text.Encoding.UTF8.GetBytes(text ?? "");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (Exception) { }
        });
        AppSettings.Instance().guitarDataBackendUrl = root + "api";
        return server;
    }

    [Fact]
    public void TheBackendIsSyncedTenMinutesAfterTheStart()
    {
        Restart();
        var urls = new List<string>();
        var server = Serve(urls, url => "[]");
        try
        {
            AppSettings.Instance().useGuitarDataBackend = true;
            UserManager.userBackendToken = "token-9";
            new GameObject("SyncManager").AddComponent<SyncManager>();
            Host.RunUntil(() => false, 599f);
            Thread.Sleep(100);
            lock (urls) Assert.Empty(urls);
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < 10)
            {
                lock (urls) if (urls.Exists(u => u.Contains("/dailyProgresses?"))) break;
                Host.Frame();
                Thread.Sleep(5);
            }
            lock (urls) Assert.Contains(urls, u => u.Contains("/dailyProgresses?") && u.EndsWith("access_token=token-9"));
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void SkillEventsAdvanceTheirSkillsToCompletionAndCountAsUncheckedProgress()
    {
        string resources = System.IO.Path.Combine(folder, "Resources");
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(resources, "Skills"));
        var skills = new JSONList { jsonList = new List<string> {
            "{\"skillId\":3,\"relatedEvent\":1,\"increment\":1,\"maxValue\":2}",
            "{\"skillId\":4,\"relatedEvent\":2,\"increment\":1,\"maxValue\":2}" } };
        System.IO.File.WriteAllText(System.IO.Path.Combine(resources, "Skills", "SkillsList.json"), JsonUtility.ToJson(skills));
        string previousResources = Environment.GetEnvironmentVariable("UNITY_RESOURCES");
        Environment.SetEnvironmentVariable("UNITY_RESOURCES", resources);
        try
        {
            var diary = Restart();
            var manager = new GuitarDiaryInner.SkillManager();
            manager.LoadSkillsFromJson();
            for (int i = 0; i < 3; i++) manager.SkillEventTriggered(SkillEvent.WatchedMelnovelIntro);
            Assert.True(manager.GetSkillWithId(3).Completed());
            Assert.False(manager.GetSkillWithId(4).Completed());
            Assert.Equal(2, diary.GetUncheckedSkillProgress());

            var reloaded = new GuitarDiaryInner.SkillManager();
            reloaded.LoadSkillsFromJson();
            Assert.True(reloaded.GetSkillWithId(3).Completed());
            Assert.Equal(0, reloaded.GetSkillWithId(4).GetSkillProgress().progression);
        }
        finally
        {
            Environment.SetEnvironmentVariable("UNITY_RESOURCES", previousResources);
        }
    }

    [Fact]
    public void AFailedChangeOfEmailIsReportedToTheAccountScreen()
    {
        var diary = Restart();
        UserManager.userBackendToken = string.Empty;
        bool? done = null;
        int code = 0;
        diary.UpdateUser("new@example.com", "18-24", "female", (success, responseCode) => { done = success; code = responseCode; });
        Assert.False(done);
        Assert.Equal(403, code);
    }

    static GuitarEditor Editor()
    {
        var go = new GameObject("GuitarEditor");
        var editor = go.AddComponent<GuitarEditor>();
        editor.makeDropdown = new GameObject("make").AddComponent<UnityEngine.UI.Dropdown>();
        editor.modelDropdown = new GameObject("model").AddComponent<UnityEngine.UI.Dropdown>();
        editor.guitarImage = new GameObject("image").AddComponent<UnityEngine.UI.RawImage>();
        editor.takePicText = new GameObject("takePic");
        editor.onDismiss = new UnityEngine.Events.UnityEvent();
        Host.Frame();
        return editor;
    }

    [Fact]
    public void TheGuitarEditorSavesTheChosenMakeAndModelAndCancelTakesThemBack()
    {
        var diary = Restart();
        var editor = Editor();
        int dismissed = 0;
        editor.onDismiss.AddListener(() => dismissed++);
        Assert.Equal("Other", editor.makeDropdown.options[editor.makeDropdown.value].text);

        editor.makeDropdown.value = 1;
        string model = editor.modelDropdown.options[0].text;
        editor.modelDropdown.value = 0;
        editor.CommitChanges();
        Assert.Equal(1, dismissed);

        diary = Restart();
        Assert.Equal("Ashton", diary.GetGuitarMake());
        Assert.Equal(model, diary.GetGuitarModel());

        editor = Editor();
        editor.makeDropdown.value = 2;
        editor.CancelChanges();
        Assert.Equal("Ashton", editor.makeDropdown.options[editor.makeDropdown.value].text);
        Assert.Equal(model, editor.modelDropdown.options[editor.modelDropdown.value].text);
    }

    [Fact]
    public void TheAccountSectionShowsTheLoginStateAndLogsOut()
    {
        var diary = Restart();
        var urls = new List<string>();
        var server = Serve(urls, url => url.Contains("/logout") ? null : "{\"id\":\"tok-1\",\"ttl\":3600,\"userId\":\"u1\"}");
        try
        {
            var go = new GameObject("Account");
            go.SetActive(false);
            var section = go.AddComponent<AccountSectionController>();
            var loginState = new GameObject("login");
            var loggedIn = new GameObject("loggedIn");
            foreach (var field in new[] { ("loginOrSignUpState", (object)loginState), ("loggedInState", loggedIn), ("logoutMessageText", new GameObject("message").AddComponent<UnityEngine.UI.Text>()) })
                typeof(AccountSectionController).GetField(field.Item1, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(section, field.Item2);
            section.onBeginLogout = new UnityEngine.Events.UnityEvent();
            section.onEndLogout = new UnityEngine.Events.UnityEvent();
            go.SetActive(true);
            Assert.True(loginState.activeSelf);
            Assert.False(loggedIn.activeSelf);

            bool? loggedInOk = null;
            diary.LoginUserWithEmail("Me@Example.com", "secret", (success, code) => loggedInOk = success);
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (loggedInOk == null && watch.Elapsed.TotalSeconds < 10) { Host.Frame(); Thread.Sleep(5); }
            Assert.True(loggedInOk);
            section.OnLoginChanged();
            Assert.True(loggedIn.activeSelf);
            Assert.False(loginState.activeSelf);

            diary.SongWasJustPlayed(new Song(), 30f);
            Assert.Equal(1, diary.GetPlaysForDate(DateTime.Now));
            bool ended = false;
            section.onEndLogout.AddListener(() => ended = true);
            section.Logout();
            while (!ended && watch.Elapsed.TotalSeconds < 20) { Host.Frame(); Thread.Sleep(5); }
            Assert.True(loginState.activeSelf);
            Assert.False(loggedIn.activeSelf);
            Assert.False(diary.IsLoggedInWithEmail());
            Assert.Equal(0, diary.GetPlaysForDate(DateTime.Now));
            lock (urls) Assert.Contains(urls, u => u.StartsWith("/api/FCUsers/logout"));
        }
        finally
        {
            server.Stop();
        }
    }
}
