using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

// The account and the diary's sync against the guitar data backend's replacement, on devices that start fresh.
[Collection("Engine")]
public class OnlineTests : IDisposable
{
    readonly GuitarDataBackend backend = new GuitarDataBackend();
    readonly string previous = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");

    public void Dispose()
    {
        backend.Dispose();
        Static(typeof(GuitarDiaryManager), "_manager", null);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", previous);
    }

    static void Static(Type type, string name, object value)
    {
        type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
    }

    // A fresh device: empty storage, the app's settings pointing at the backend; the diary starts and logs in anonymously.
    GuitarDiaryManager FreshDevice()
    {
        Host.Reset();
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "online-" + Guid.NewGuid().ToString("N")));
        Static(typeof(AppSettings), "_instance", null);
        Static(typeof(GuitarDiaryManager), "_manager", null);
        UserManager.userBackendToken = string.Empty;
        var settings = new GameObject("AppSettings").AddComponent<AppSettings>();
        settings.transform.SetParent(new GameObject("Managers").transform);
        settings.guitarDataBackendUrl = backend.Url + "api";
        var diary = GuitarDiaryManager.Instance();
        Assert.True(Wait(() => UserManager.IsLoggedIn), "no anonymous login");
        return diary;
    }

    static bool Wait(Func<bool> done) => Program.Run(done, 60f);

    // A view with each of its public UI fields given an object of its own, as the scene would.
    static T View<T>() where T : MonoBehaviour
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        var view = go.AddComponent<T>();
        foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
            if (field.FieldType == typeof(GameObject)) field.SetValue(view, new GameObject(field.Name));
            else if (typeof(Component).IsAssignableFrom(field.FieldType)) field.SetValue(view, new GameObject(field.Name).AddComponent(field.FieldType));
        go.SetActive(true);
        return view;
    }

    [Fact]
    public void AnAccountIsRegisteredLoggedOutAndLoggedInAgainButNotWithAWrongPassword()
    {
        var diary = FreshDevice();
        var tab = View<AccountTab>();
        Assert.True(tab.LogInOrCreateStateUI.activeSelf);
        tab.TransitionToCreateAccountStateUI();
        tab.emailInput.text = "Player@Example.com";
        tab.passwordInput.text = tab.retypePasswordInput.text = "secret1";
        tab.ageGroupDropdown.captionText = new GameObject("Caption").AddComponent<Text>();
        tab.ageGroupDropdown.captionText.text = "18-24";
        tab.DoSignup();
        Assert.True(Wait(() => tab.LoggedInStateUI.activeSelf), "not registered: " + tab.errorMessage.text);
        Assert.True(diary.IsLoggedInWithEmail());
        Assert.Equal("player@example.com", tab.emailTextLoggedIn.text);

        tab.Logout();
        Assert.True(Wait(() => tab.LogInOrCreateStateUI.activeSelf), "not logged out: " + tab.errorMessageLoggedIn.text);
        Assert.False(diary.IsLoggedInWithEmail());
        // The logout starts a new anonymous session; a login that ends before it would be overwritten.
        Assert.True(Wait(() => UserManager.IsLoggedIn), "no anonymous login after the logout");

        tab.TransitionToLogInStateUI();
        tab.emailInputLogin.text = "player@example.com";
        tab.passwordInputLogin.text = "secret2";
        tab.DoLogin();
        Assert.True(Wait(() => tab.loginButton.naviInteractable));
        Assert.Equal("LOGIN FAILED. PLEASE TRY AGAIN", tab.errorMessageLogin.text);
        Assert.False(diary.IsLoggedInWithEmail());

        tab.passwordInputLogin.text = "secret1";
        tab.DoLogin();
        Assert.True(Wait(() => tab.LoggedInStateUI.activeSelf), "not logged in");
        Assert.True(diary.IsLoggedInWithEmail());
    }

    [Fact]
    public void TheEditAccountViewShowsTheStoredAgeGroup()
    {
        var diary = FreshDevice();
        var tab = View<AccountTab>();
        tab.ageGroupEditDropdown.captionText = new GameObject("Caption").AddComponent<Text>();
        tab.ageGroupEditDropdown.AddOptions(new List<string> { "n/a", "13-17", "18-24", "25-34", "35-54", "55+" });
        diary.SetGender("Male");
        diary.SetAgeGroup("25-34");
        tab.TransitionToEditAccountStateUI();
        Assert.Equal("25-34", tab.ageGroupEditDropdown.captionText.text);
    }

    [Fact]
    public void PlaysReachTheServerAndComeBackToTheProgressTabAfterALoginOnAFreshDevice()
    {
        var diary = FreshDevice();
        bool? registered = null;
        diary.RegisterUser("fan@example.com", "secret1", "18-24", "n/a", (success, code) => registered = success);
        Assert.True(Wait(() => registered != null) && registered.Value);
        diary.SongWasJustPlayed(new Song { songIdInList = "starter-1", title = "First Steps", artist = "A Band" }, 90f);
        diary.SongWasJustPlayed(new Song { songIdInList = "stage-1", title = "Open Road", artist = "A Band" }, 90f);
        string plays = backend.Url + "api/FCUsers/me/fCUserData/songPlays?access_token=" + UserManager.userBackendToken;
        using var client = new System.Net.Http.HttpClient();
        Assert.True(Wait(() => client.GetStringAsync(plays).Result.Contains("\"songId\":\"stage-1\"")), "the play did not reach the server");

        diary = FreshDevice();
        var tab = ProgressTab();
        Assert.True(tab.m_songPlayHintBox.activeSelf);
        bool? loggedIn = null;
        diary.LoginUserWithEmail("fan@example.com", "secret1", (success, code) => loggedIn = success);
        Assert.True(Wait(() => !tab.m_songPlayHintBox.activeSelf), "the progress tab shows no plays");
        Assert.True(loggedIn);
        Assert.Equal(new[] { "starter-1", "stage-1" }, diary.GetSongPlays().ConvertAll(play => play.GetSongId()));
        Assert.True(tab.m_buttonToDisable.gameObject.activeSelf);
        tab.m_detailsPane = View<DetailsPane>();
        tab.GetComponentInChildren<DataPoint>().GetComponent<Button>().onClick.Invoke();
        Assert.Contains("First Steps", tab.m_detailsPane.m_description.text);
        Assert.Contains("Open Road", tab.m_detailsPane.m_description.text);
    }

    [Fact]
    public void AnEmailUserWhoseTokenHasExpiredIsNotLoggedInAsTheAnonymousAccountAtTheNextLaunch()
    {
        var diary = FreshDevice();
        bool? registered = null;
        diary.RegisterUser("fan@example.com", "secret1", "18-24", "n/a", (success, code) => registered = success);
        Assert.True(Wait(() => registered != null) && registered.Value);
        // On another device, which has its own anonymous account, the user logs in with e-mail.
        diary = FreshDevice();
        bool? loggedIn = null;
        diary.LoginUserWithEmail("fan@example.com", "secret1", (success, code) => loggedIn = success);
        Assert.True(Wait(() => loggedIn != null) && loggedIn.Value);
        string token = UserManager.userBackendToken;

        // The app is launched again after the stored login has run out.
        PlayerPrefs.SetInt("access_token_expires", (int)TimeUtils.DateTimeToUnixTimeStamp(DateTime.Now.AddDays(-1)));
        Static(typeof(GuitarDiaryManager), "_manager", null);
        GuitarDiaryManager.Instance();
        Program.Run(() => UserManager.userBackendToken != token, 10f);
        Assert.Equal(token, UserManager.userBackendToken);
        Assert.Equal(1, PlayerPrefs.GetInt("Logged_in_with_email", 0));
    }

    // The progress tab with the diagram it draws on: the axes, the line, a mark prefab and the grade sprites.
    static ProgressTab ProgressTab()
    {
        var go = new GameObject("ProgressTab", typeof(RectTransform), typeof(ElementMover));
        go.SetActive(false);
        var tab = go.AddComponent<ProgressTab>();
        var diagram = new GameObject("Diagram", typeof(RectTransform), typeof(UILineRenderer));
        diagram.transform.SetParent(go.transform);
        var instantiator = diagram.AddComponent<DiagramInstantiator>();
        foreach (var axis in new[] { "_xParent", "_yParent" })
            typeof(DiagramInstantiator).GetField(axis, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(instantiator, new GameObject(axis).transform);
        instantiator.m_stringPrefab = new GameObject("Label").AddComponent<Text>();
        var mark = new GameObject("Mark", typeof(RectTransform), typeof(Image), typeof(Button));
        new GameObject("Count").AddComponent<Text>().transform.SetParent(mark.transform);
        mark.AddComponent<DataPoint>();
        instantiator.m_markPrefab = mark;
        tab.m_songPlayHintBox = new GameObject("Hint");
        tab.m_songPlayHintText = new GameObject("HintText").AddComponent<Text>();
        tab.m_buttonToDisable = new GameObject("Details").AddComponent<Button>();
        tab.m_labelPrefabs = new List<GameObject>();
        tab.m_grades = new List<Color> { Color.green, Color.yellow, Color.red };
        tab.m_dataPointSprites = new List<Sprite>(new Sprite[9]);
        go.SetActive(true);
        Host.Frame();
        return tab;
    }
}
