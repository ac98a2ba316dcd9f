using System;
using System.Collections.Generic;
using System.Linq;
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
        CurrentSong.song = null;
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

    // Runs frames for up to ten seconds of real time until the sync has asked for the daily progresses.
    static void WaitForSync(List<string> urls)
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        while (watch.Elapsed.TotalSeconds < 10)
        {
            lock (urls) if (urls.Exists(u => u.Contains("/dailyProgresses?"))) break;
            Host.Frame();
            Thread.Sleep(5);
        }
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
            WaitForSync(urls);
            lock (urls) Assert.Contains(urls, u => u.Contains("/dailyProgresses?") && u.EndsWith("access_token=token-9"));
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void TheBackendIsSyncedAgainAfterTheSyncManagerIsDisabledAndEnabled()
    {
        Restart();
        var urls = new List<string>();
        var server = Serve(urls, url => "[]");
        try
        {
            AppSettings.Instance().useGuitarDataBackend = true;
            UserManager.userBackendToken = "token-9";
            var sync = new GameObject("SyncManager").AddComponent<SyncManager>();
            Host.Frame();
            sync.enabled = false;
            sync.enabled = true;
            Host.RunUntil(() => false, 601f);
            WaitForSync(urls);
            lock (urls) Assert.Contains(urls, u => u.Contains("/dailyProgresses?"));
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void TheShippedSkillsLoadWithBadgesAndAReportedEventAdvancesItsSkillOnly()
    {
        var diary = Restart();
        var skills = diary.GetAllSkills();
        Assert.NotEmpty(skills);
        Assert.All(skills, skill => Assert.NotNull(skill.GetSkillBadge()));
        var intro = skills.Find(skill => skill.relatedEvent == SkillEvent.WatchedMelnovelIntro);
        var video = skills.Find(skill => skill.relatedEvent == SkillEvent.WatchedMelnovelChordVideo);

        var helper = new GameObject("helper").AddComponent<ReportSkillEventHelper>();
        for (int i = 0; i <= intro.maxValue; i++) helper.ReportEvent(SkillEvent.WatchedMelnovelIntro);
        Assert.True(intro.Completed());
        Assert.Equal(0, video.GetSkillProgress().progression);
        Assert.Equal(intro.maxValue, diary.GetUncheckedSkillProgress());

        diary = Restart();
        Assert.True(diary.GetSkillWithId(intro.skillId).Completed());
        Assert.False(diary.GetSkillWithId(video.skillId).Completed());
    }

    static PlayerLevelManager LevelManager()
    {
        var manager = new GameObject("PlayerLevelManager").AddComponent<PlayerLevelManager>();
        manager.playerTiers = new[] {
            new PlayerLevelManager.PlayerLevelTier { tierTitle = "Strummer", tier = 1, requiredLevelToAchieve = 1 },
            new PlayerLevelManager.PlayerLevelTier { tierTitle = "Starter", tier = 0, requiredLevelToAchieve = 0 } };
        manager.onExperienceRewarded = new PlayerLevelManager.OnExperienceRewarded();
        manager.onLevelAchieved = new PlayerLevelManager.OnLevelAchieved();
        Host.Frame();
        return manager;
    }

    // As the song player's events reach the manager: a new song, play, and its end.
    static void PlaySong(PlayerLevelManager manager, float seconds)
    {
        manager.StartedNewSong();
        manager.PlayingResumed();
        Host.RunUntil(() => false, seconds);
        manager.RewardXpPointsForPlaytime();
    }

    [Fact]
    public void AMinuteOfASongAtFullChordsIsRewardedLevelsUpAndCountsForTheDiary()
    {
        var diary = Restart();
        diary.SetCurrentChordLevel(ChordLevel.Hard, false);
        diary.SetCurrentLevelExperience(450);
        CurrentSong.song = new Song { genre = Genre.Rock, chords = new List<List<Chord>> { new List<Chord> { new Chord("G", 1f) } } };
        var manager = LevelManager();
        Assert.Equal("Starter", manager.currentTier.tierTitle);
        var rewarded = new List<PlayerLevelManager.LevelAdvancement>();
        var achieved = new List<PlayerLevelManager.LevelAdvancement>();
        manager.onExperienceRewarded.AddListener(rewarded.Add);
        manager.onLevelAchieved.AddListener(achieved.AddRange);

        PlaySong(manager, 60.1f);
        // 500 points a minute, times 1.2 at full chords: 1050, of which level 0 takes 1000.
        Assert.Equal(1050, rewarded.Single().newExp, 1);
        Assert.Equal(1, achieved.Single().level);
        Assert.Equal("Strummer", achieved.Single().playerTier.tierTitle);
        Assert.Equal("Strummer", manager.currentTier.tierTitle);
        Assert.Equal(1, diary.GetPlaysForDate(DateTime.Now));
        Assert.Equal(1, diary.GetCurrentStreak());
        Assert.Equal(1, diary.GetAllSkills().Find(skill => skill.relatedEvent == SkillEvent.None && skill.relatedSongParameter == SongSkillParameter.Genre).GetSkillProgress().progression);

        diary = Restart();
        Assert.Equal(1, diary.GetPlayerLevel());
        Assert.Equal(50, diary.GetCurrentLevelExperience(), 1);
    }

    [Fact]
    public void ASongUnderEightSecondsEarnsNothing()
    {
        var diary = Restart();
        var manager = LevelManager();
        int rewards = 0;
        manager.onExperienceRewarded.AddListener(advancement => rewards++);
        PlaySong(manager, 7f);
        Assert.Equal(0, rewards);
        Assert.Equal(0, diary.GetCurrentLevelExperience());
        Assert.Equal(0, diary.GetPlaysForDate(DateTime.Now));
    }

    [Fact]
    public void TheDiaryShowsOneTabAtATime()
    {
        Restart();
        var go = new GameObject("Diary");
        go.SetActive(false);
        var diary = go.AddComponent<GuitarDiary>();
        diary.generalTab = new GameObject("general");
        diary.skillsTab = new GameObject("skills");
        diary.goalsTab = new GameObject("goals");
        diary.accountTab = new GameObject("account");
        diary.generalTabButton = new GameObject("b0").AddComponent<NaviButton>();
        diary.skillsTabButton = new GameObject("b1").AddComponent<NaviButton>();
        diary.goalsTabButton = new GameObject("b2").AddComponent<NaviButton>();
        diary.accountTabButton = new GameObject("b3").AddComponent<NaviButton>();
        go.SetActive(true);
        Host.Frame();
        var tabs = new[] { diary.generalTab, diary.skillsTab, diary.goalsTab, diary.accountTab };
        for (int shown = 0; shown < 4; shown++)
        {
            diary.SwitchToTab(shown);
            for (int i = 0; i < 4; i++) Assert.Equal(i == shown, tabs[i].activeSelf);
        }
        diary.SwitchToTab(0);
        Assert.Equal(new[] { true, false, false, false }, tabs.Select(tab => tab.activeSelf));
    }

    [Fact]
    public void ThePianokeLevelScreenOpensForANewUserAtBeginner()
    {
        Restart();
        var go = new GameObject("PianokeLevel");
        go.SetActive(false);
        var controller = go.AddComponent<PianokeLevelController>();
        var items = new PianokeLevelController.LevelItem[4];
        for (int i = 0; i < 4; i++)
            items[i] = new PianokeLevelController.LevelItem {
                toggle = new GameObject("toggle").AddComponent<UnityEngine.UI.Toggle>(), icon = new GameObject("icon").AddComponent<UnityEngine.UI.Image>(),
                detail = new GameObject("detail").AddComponent<UnityEngine.UI.Image>(), description = new GameObject("text").AddComponent<UnityEngine.UI.Text>() };
        foreach (var field in new[] { ("levelItems", (object)items), ("phoneIcons", new Sprite[4]), ("tabletIcons", new Sprite[4]) })
            typeof(PianokeLevelController).GetField(field.Item1, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(controller, field.Item2);
        go.SetActive(true);
        Host.Frame();
        Assert.True(items[0].toggle.isOn);
        Assert.Equal(PianokeLevelController.PianokeLevel.SingleFingerWhiteKeys, PianokeLevelController.CurrentLevel);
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
