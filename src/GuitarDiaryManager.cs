/*
 * Acts as a lazily created singleton that sits between the UI and three helpers: a UserManager, a
 * DailyGoalManager and a SkillManager. Most calls pass straight through to one of them. Setters
 * write the new value to UserManager first and then raise the matching event, so subscribed views
 * such as GuitarEditor can refresh. A count of unchecked skill progress lives apart from these
 * helpers, in PlayerPrefs. Sync, load and overwrite calls fan out to the three helpers in the same
 * fixed order each time. UserDataWasUpdated re-raises every profile event from a freshly received
 * IUserData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Handles all of the custom game logic when the customer is using the
// Guitar Diary app or just playing normal songs
public class GuitarDiaryManager
{
    // Reported levels of the Pianoke app.
    public const string PianokeLevelBeginner = PianokeUserData.UserLevelBeginner;
    /// <summary>
    /// These are const aliases of the PianokeUserData constants, so they compile to the same
    /// strings, and a reported level can be compared against either set with the same result.
    /// </summary>
    public const string PianokeLevelBeginnerPlus = PianokeUserData.UserLevelBeginnerPlus;
    public const string PianokeLevelIntermediate = PianokeUserData.UserLevelIntermediate;
    public const string PianokeLevelAdvanced = PianokeUserData.UserLevelAdvanced;

    /// <summary>
    /// Success flag plus a response code; instances are handed to UserManager unchanged and invoked
    /// there.
    /// </summary>
    public delegate void OnActionComplete(bool success, int responseCode);

    // Games might be able to change the chord level for various customer use cases
    public event Action<ChordLevel> onChordLevelChanged;

    // When the song plays are retrieved.
    public event Action<List<ISongPlay>> onSongPlaysChanged;

    // When the guitar model changed
    public event Action<string> onGuitarModelChanged;

    // When the guitar make changed
    public event Action<string> onGuitarMakeChanged;

    // When the guitar image changed
    public event Action<Texture2D> onGuitarImageChanged;

    // when age group changed
    public event Action<string> onAgeGroupChanged;

    // when gender changed
    public event Action<string> onGenderChanged;

    // when player level changed
    public event Action<int> onPlayerLevelChanged;

    // when player level experience changed
    public event Action<double> onPlayerLevelExperienceChanged;

    // when user level changed
    public event Action<string> onUserLevelChanged;

    /// <summary>
    /// Built on the first Instance() call and never cleared by this class, so every caller shares
    /// one manager for the app's lifetime.
    /// </summary>
    private static GuitarDiaryManager _manager;

    /// <summary>
    /// Assigned by Instance() rather than the constructor; Init dereferences it, so it must be set
    /// before Init runs.
    /// </summary>
    private UserManager userManager;

    /// <summary>
    /// Stays null until Init runs, so the play, goal and streak methods need Init to have been
    /// called.
    /// </summary>
    private GuitarDiaryInner.DailyGoalManager dailyGoalManager;

    /// <summary>
    /// Created together with the object; Init only fills it from JSON through LoadSkills.
    /// </summary>
    private GuitarDiaryInner.SkillManager skillManager = new GuitarDiaryInner.SkillManager();

    /// <summary>
    /// Private so that the only way to get an instance is Instance(), which also wires up and
    /// initialises it.
    /// </summary>
    private GuitarDiaryManager() {

    }

    /// <summary>
    /// Order matters on first use: create the object, give it a UserManager, then Init, which calls
    /// InitUserManager on that UserManager.
    /// </summary>
    public static GuitarDiaryManager Instance()
    {
        if (_manager == null)
        {
            _manager = new GuitarDiaryManager();
            _manager.userManager = new UserManager();
            _manager.Init();
        }
        return _manager;
    }

    /// <summary>
    /// Public and re-runnable; a second call replaces the daily goal manager and repeats user init
    /// and skill loading on the same skillManager.
    /// </summary>
    public void Init() {
        dailyGoalManager = new GuitarDiaryInner.DailyGoalManager();
        userManager.InitUserManager();
        LoadSkills();
    }

    private void LoadSkills()
    {
        skillManager.LoadSkillsFromJson();
    }

    /// <summary>
    /// Bumps a PlayerPrefs counter, starting it at 1 when the key is absent; e.g. absent gives 1,
    /// and the next two calls give 2 then 3.
    /// </summary>
    private void AddUncheckedSkillProgress()
    {
        if (PlayerPrefs.HasKey("UncheckedSkills"))
        {
            PlayerPrefs.SetInt("UncheckedSkills", PlayerPrefs.GetInt("UncheckedSkills") + 1);
        }
        else
        {
            PlayerPrefs.SetInt("UncheckedSkills", 1);
        }
        // Flushes PlayerPrefs to disk immediately so the count survives an unexpected quit.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Returns 0 for a missing key, so a counter that was never set and one just reset look the
    /// same.
    /// </summary>
    public int GetUncheckedSkillProgress()
    {
        if (PlayerPrefs.HasKey("UncheckedSkills"))
        {
            return PlayerPrefs.GetInt("UncheckedSkills");
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Deleting the key, rather than writing 0, makes the next AddUncheckedSkillProgress start
    /// again at 1.
    /// </summary>
    public void ResetUncheckedSkillProgress()
    {
        if (PlayerPrefs.HasKey("UncheckedSkills"))
        {
            PlayerPrefs.DeleteKey("UncheckedSkills");
        }
        PlayerPrefs.Save();
    }

    #region interfaces called by ui

    public void RegisterUser(String email, String password, string ageGroup, string gender, OnActionComplete onComplete)
    {
        userManager.RegisterUser(email.ToLowerInvariant(), password, ageGroup, gender, onComplete);
    }

    public void RegisterUser(String email, String password, string ageGroup, string gender, string skillLevel, OnActionComplete onComplete)
    {
        userManager.RegisterUser(email.ToLowerInvariant(), password, ageGroup, gender, skillLevel, onComplete);
    }

    public void UpdateUser(String email, string ageGroup, string gender, OnActionComplete onComplete)
    {
        userManager.UpdateUserInfo(email.ToLowerInvariant(), ageGroup, gender, onComplete);
    }

    /// <summary>
    /// The trailing true is a fixed fourth argument to UserManager; callers cannot change it.
    /// </summary>
    public void LoginUserWithEmail(string email, string password, OnActionComplete onComplete)
    {
        userManager.LoginWithEmailAndPassword(email.ToLowerInvariant(), password, onComplete, true);
    }

    public bool IsLoggedInWithEmail()
    {
        return userManager.IsLoggedInWithEmail();
    }

    public void LogoutCurrentUser(OnActionComplete onComplete)
    {
        userManager.Logout(onComplete);
    }

    #endregion

    #region getters and setters

    #region chord level

    public ChordLevel GetCurrentChordLevel()
    {
        return userManager.GetCurrentChordLevel();
    }

    public void SetCurrentChordLevel(ChordLevel chordLevel, bool logMixpanel = true)
    {
        userManager.SetCurrentChordLevel(chordLevel);

        // Raising a C# event with no subscribers would throw NullReferenceException, which is why
        // every raise in this class is guarded by a null check.
        if (onChordLevelChanged != null)
        {
            onChordLevelChanged(chordLevel);
        }

        string levelForMixpanel = "(unknown)";
        switch (chordLevel)
        {
            case ChordLevel.Easy:
                levelForMixpanel = "1-string";
                break;
            case ChordLevel.Medium:
                levelForMixpanel = "3-strings";
                break;
            case ChordLevel.Hard:
                levelForMixpanel = "fullChords";
                break;
            case ChordLevel.Advanced:
                levelForMixpanel = "moneyChords";
                break;
        }

        if (logMixpanel)
        {

        }
    }
    #endregion

    #region plays

    public int GetPlaysForDate(DateTime date)
    {
        return dailyGoalManager.GetPlaysForDate(date);
    }

    public bool ReachedGoalOnDate(DateTime date)
    {
        return dailyGoalManager.ReachedGoalOnDate(date);
    }

    /// <summary>
    /// Returns whatever list UserManager holds; onSongPlaysChanged fires separately, through
    /// SongPlaysUpdated.
    /// </summary>
    public List<ISongPlay> GetSongPlays()
    {
        return userManager.GetSongPlays();
    }

    #endregion

    #region guitar model
    public void SetGuitarModel(string model)
    {
        userManager.SetGuitarModel(model);

        if (onGuitarModelChanged != null)
        {
            onGuitarModelChanged(model);
        }
    }
    public string GetGuitarModel()
    {
        return userManager.GetGuitarModel();
    }


    #endregion

    #region guitar make
    public void SetGuitarMake(string make)
    {
        userManager.SetGuitarMake(make);

        if (onGuitarMakeChanged != null)
        {
            onGuitarMakeChanged(make);
        }
    }
    public string GetGuitarMake()
    {
        return userManager.GetGuitarMake();
    }
    #endregion

    #region guitar image
    public void SetGuitarImage(Texture2D image)
    {
        userManager.SetGuitarImage(image);

        if (onGuitarImageChanged != null)
        {
            onGuitarImageChanged(image);
        }
    }
    public Texture2D GetGuitarImage()
    {
        return userManager.GetGuitarImage();
    }
    #endregion

    #region streaks
    public int GetCurrentStreak()
    {
        // Streak values live on the current IUserData, so they follow whichever user data
        // UserManager currently holds.
        return userManager.GetCurrentUserData().GetCurrentStreak();
    }

    // At most once a day; a day without the goal reached before it starts the streak again.
    public void MaybeIncreaseCurrentStreakByOne()
    {
        IUserData userData = userManager.GetCurrentUserData();
        // Compares only the calendar date of the last increase with today, so a second call on the
        // same day returns before anything changes.
        if (TimeUtils.UnixTimeStampToDateTime(userData.GetLastStreakIncreaseTimestamp()).Date == DateTime.Today) return;
        // Example: a streak of 4 becomes 5 if yesterday's goal was reached; otherwise it restarts
        // at 1, whatever its old value.
        userData.SetCurrentStreak(dailyGoalManager.ReachedGoalYesterday() ? userData.GetCurrentStreak() + 1 : 1);
        // The best streak only ever grows: a best of 3 and a new current of 5 give 5, while a best
        // of 7 stays 7.
        userData.SetBestStreak(Math.Max(userData.GetBestStreak(), userData.GetCurrentStreak()));
        // Stamping the time before saving is what makes the same-day check above skip any later
        // calls today.
        userData.SetLastStreakIncreaseTimestamp(TimeUtils.DateTimeToUnixTimeStamp(DateTime.Now));
        // Persists the streak, best streak and timestamp in one save.
        userManager.SaveUserData();
    }

    public void ResetCurrentStreak()
    {

    }

    public void CheckStreakContinuation()
    {

    }

    public int GetBestStreak()
    {
        return userManager.GetCurrentUserData().GetBestStreak();
    }
    #endregion

    #region daily goal

    public int GetDailyGoal()
    {
        return userManager.GetCurrentUserData().GetCurrentDailyGoal();
    }

    /// <summary>
    /// Writes the goal and saves at once; unlike the profile setters, it raises no event.
    /// </summary>
    public void SetDailyGoal(int goal)
    {
        userManager.GetCurrentUserData().SetCurrentDailyGoal(goal);
        userManager.SaveUserData();
    }

    #endregion


    #region user information

    /// <summary>
    /// Returns the same fixed strings for every user, here and in GetFavoriteGenre; no user data is
    /// read.
    /// </summary>
    public string GetPlayerTitle()
    {
        return "Rock Star";
    }

    public string GetFavoriteGenre()
    {
        return "Rock";
    }

    public string GetAgeGroup()
    {
        return userManager.GetAgeGroup();
    }

    public void SetAgeGroup(string ageGroup)
    {
        // The event carries the value passed in, not the value read back, so any normalisation
        // inside the user data is not reflected in what listeners receive.
        userManager.SetAgeGroup(ageGroup);
        // trigger an event for age group change
        if (onAgeGroupChanged != null)
        {
            onAgeGroupChanged(ageGroup);
        }
    }

    public string GetEmail()
    {
        return userManager.GetEmail();
    }

    public string GetGender()
    {
        return userManager.GetGender();
    }

    public void SetGender(string gender)
    {
        userManager.SetGender(gender);
        // trigger an event for gender change
        if (onGenderChanged != null)
        {
            onGenderChanged(gender);
        }
    }

    #endregion


    #region skills

    public Skill GetSkillWithId(int id)
    {
        return skillManager.GetSkillWithId(id);
    }

    public List<Skill> GetAllSkills()
    {
        return skillManager.GetAllSkills();
    }

    /// <summary>
    /// Only bumps the PlayerPrefs counter; the skill argument is not read.
    /// </summary>
    public void SkillProgressed(Skill skill)
    {
        AddUncheckedSkillProgress();
    }
    #endregion

    public int GetPlayerLevel()
    {
        return userManager.GetPlayerLevel();
    }

    public void SetPlayerLevel(int level)
    {
        // Stores first and then notifies, so listeners calling GetPlayerLevel inside the handler
        // see the new level.
        userManager.SetPlayerLevel(level);

        if (onPlayerLevelChanged != null)
        {
            onPlayerLevelChanged(level);
        }
    }

    public double GetCurrentLevelExperience()
    {
        return userManager.GetCurrentLevelExperience();
    }

    /// <summary>
    /// Raises no event; onPlayerLevelExperienceChanged fires only from UserDataWasUpdated.
    /// </summary>
    public void SetCurrentLevelExperience(double exp)
    {
        userManager.SetCurrentLevelExperience(exp);
    }

    #endregion

    /// <summary>
    /// The event carries the level read back from UserManager after it advanced, rather than a
    /// value computed here.
    /// </summary>
    public void AdvancePlayerLevelByOne(double newLevelExp)
    {
        userManager.AdvancePlayerLevelByOne(newLevelExp);

        if (onPlayerLevelChanged != null)
        {
            onPlayerLevelChanged(GetPlayerLevel());
        }
    }

    /// <summary>
    /// Wraps the reported-level methods, so assigning UserLevel also raises onUserLevelChanged.
    /// </summary>
    public string UserLevel
    {
        get { return GetReportedLevel(); }
        set { SetReportedLevel(value); }
    }

    public string GetReportedLevel()
    {
        return userManager.GetReportedLevel();
    }

    public void SetReportedLevel(string level)
    {
        userManager.SetReportedLevel(level);

        if (onUserLevelChanged != null)
        {
            onUserLevelChanged(level);
        }
    }

    public string GetCodeIssuer()
    {
        return userManager.GetCodeIssuer();
    }

    public void SetCodeIssuer(string codeIssuer)
    {
        userManager.SetCodeIssuer(codeIssuer);
    }

    /// <summary>
    /// UserManager records the play first, then the daily goal manager is told a play happened;
    /// only the former receives the song and its length.
    /// </summary>
    public void SongWasJustPlayed(Song song, float playedLength)
    {
        userManager.SongWasJustPlayed(song, playedLength);
        dailyGoalManager.SongWasJustPlayed();
    }

    /// <summary>
    /// The song defaults to null, so events with no song are passed on as null to the skill
    /// manager.
    /// </summary>
    public void SkillEventTriggered(SkillEvent skillEvent, Song song = null) {
        skillManager.SkillEventTriggered(skillEvent, song);

    }

    public void SendSkillTest(Skill newSkill)
    {
    }

    /// <summary>
    /// Does nothing unless AppSettings enables the guitar data backend; the order is user data,
    /// then daily progress, then skills.
    /// </summary>
    public void SyncBackend()
    {
        if (AppSettings.Instance().useGuitarDataBackend)
        {
            userManager.SyncUserDataWithBackend();
            dailyGoalManager.SyncWithBackend();
            skillManager.SyncWithBackend();
        }
    }

    /// <summary>
    /// Gated by the same AppSettings flag as SyncBackend, and pulls from the backend in the same
    /// three-part order.
    /// </summary>
    public void OverwriteLocalDataFromBackend()
    {
        if (AppSettings.Instance().useGuitarDataBackend)
        {
            userManager.GetUserDataFromBackend();
            dailyGoalManager.GetDailyProgressesFromBackend();
            skillManager.GetSkillProgressesFromBackend();
        }
    }

    /// <summary>
    /// clearPrev reaches only the skill manager; user data and daily progress are loaded the same
    /// way either way.
    /// </summary>
    public void LoadLocalData(bool clearPrev = false)
    {
        userManager.LoadLocalUserData();
        dailyGoalManager.LoadDailyProgresses();
        skillManager.LoadSkillProgresses(clearPrev);
    }

    /// <summary>
    /// Saves only user data; daily progress and skill progress are not saved by this call.
    /// </summary>
    public void SaveAllLocalData()
    {
        userManager.SaveUserData();
    }

    /// <summary>
    /// Re-raises every profile event from the received data, so each listener refreshes in one
    /// pass; the image comes from userManager.GetGuitarImage rather than from userData.
    /// </summary>
    public void UserDataWasUpdated(IUserData userData)
    {
        if (onChordLevelChanged != null)
        {
            onChordLevelChanged(userData.GetCurrentChordLevel());
        }
        if (onGuitarModelChanged != null)
        {
            onGuitarModelChanged(userData.GetInstrumentModel());
        }
        if (onGuitarMakeChanged != null)
        {
            onGuitarMakeChanged(userData.GetInstrumentMake());
        }
        if (onGuitarImageChanged != null)
        {
            onGuitarImageChanged(userManager.GetGuitarImage());
        }
        if (onAgeGroupChanged != null)
        {
            onAgeGroupChanged(userData.GetAgeGroup());
        }
        if (onGenderChanged != null)
        {
            onGenderChanged(userData.GetGender());
        }
        if (onPlayerLevelChanged != null)
        {
            onPlayerLevelChanged(userData.GetPlayerLevel());
        }
        if (onPlayerLevelExperienceChanged != null)
        {
            onPlayerLevelExperienceChanged(userData.GetPlayerLevelExperience());
        }
        if (onUserLevelChanged != null)
        {
            onUserLevelChanged(userData.GetReportedLevel());
        }
    }

    /// <summary>
    /// Only forwards the list to onSongPlaysChanged; nothing is stored here.
    /// </summary>
    public void SongPlaysUpdated(List<ISongPlay> songPlays)
    {
        if (onSongPlaysChanged != null)
        {
            onSongPlaysChanged(songPlays);
        }
    }

    public void SkillWasUpdatedFromBackend(Skill skill)
    {
    }
}
