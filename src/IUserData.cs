/*
 * A user's profile as kept locally and on the backend: instrument, guitar code, personal data, chord level, goals, streaks and player level.
 */
public interface IUserData
{
    string GetInstrumentMake();
    void SetInstrumentMake(string make);
    string GetInstrumentModel();
    void SetInstrumentModel(string model);
    string GetInstrumentImageB64();
    void SetInstrumentImageB64(string img);
    string GetGuitarCode();
    void SetGuitarCode(string code);
    string GetCodeIssuer();
    void SetCodeIssuer(string issuer);
    string GetAgeGroup();
    void SetAgeGroup(string ageGroup);
    string GetGender();
    void SetGender(string gender);
    string GetReportedGenre();
    void SetReportedGenre(string genre);
    ChordLevel GetCurrentChordLevel();
    void SetCurrentChordLevel(ChordLevel level);
    int GetCurrentDailyGoal();
    void SetCurrentDailyGoal(int goal);
    int GetCurrentStreak();
    void SetCurrentStreak(int streak);
    int GetBestStreak();
    void SetBestStreak(int streak);
    double GetLastStreakIncreaseTimestamp();
    void SetLastStreakIncreaseTimestamp(double timestamp);
    double GetUpdatedAtTimestamp();
    void SetUpdatedAtTimestamp(double timestamp);
    int GetPlayerLevel();
    void SetPlayerLevel(int level);
    double GetPlayerLevelExperience();
    void SetPlayerLevelExperience(double exp);
    string GetReportedLevel();
    void SetReportedLevel(string level);
}
