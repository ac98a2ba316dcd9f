/*
 * Holds a user's profile as a serializable IUserData with public fields, filled from JSON by
 * Unity's JsonUtility in CreateFromJson. Instrument details, the image as a base64 string, the
 * code and issuer, demographics, the reported genre and level, the update time and the chord level
 * are stored. Daily goal, streak, player level and experience are not kept: their getters return 0
 * and their setters do nothing.
 */
using System;
using UnityEngine;

[Serializable]
public class JalnorelUserData : IUserData {

    public string ukeMake;

    public string ukeModel;

    /// <summary>
    /// The instrument image is kept as a base64 string, so it can travel inside the JSON.
    /// </summary>
    public string ukeImageB64;

    public string guitarCode;

    public string codeIssuer;

    public string ageGroup;

    public string gender;

    public string reportedGenre;

    public string reportedLevel;

    public double updatedAtTimestamp;

    /// <summary>
    /// A freshly constructed object starts at ChordLevel.Hard until a setter or loaded data changes
    /// it.
    /// </summary>
    public ChordLevel currentChordLevel = ChordLevel.Hard;

    public JalnorelUserData()
    {

    }

    /// <summary>
    /// A thin wrapper around JsonUtility.FromJson that returns a new object built from the given
    /// text.
    /// </summary>
    public static JalnorelUserData CreateFromJson(string json)
    {
        JalnorelUserData data = JsonUtility.FromJson<JalnorelUserData>(json);
        return data;
    }

    public string GetInstrumentMake() { return ukeMake; }
    public void SetInstrumentMake(string make) { this.ukeMake = make; }

    public string GetInstrumentModel() { return ukeModel; }
    public void SetInstrumentModel(string model) { this.ukeModel = model; }

    public string GetInstrumentImageB64() { return ukeImageB64; }
    public void SetInstrumentImageB64(string img) { this.ukeImageB64 = img; }

    public string GetGuitarCode() { return guitarCode; }
    public void SetGuitarCode(string code) { this.guitarCode = code; }

    public string GetCodeIssuer() { return codeIssuer; }
    public void SetCodeIssuer(string issuer) { this.codeIssuer = issuer; }
    
    public string GetAgeGroup() { return ageGroup; }
    /// <summary>
    /// The age group is stored lower-cased with the current culture, e.g. "Teen" becomes "teen"; a
    /// null argument throws NullReferenceException.
    /// </summary>
    public void SetAgeGroup(string ageGroup) { this.ageGroup = ageGroup.ToLower(); }

    public string GetGender() { return gender; }
    public void SetGender(string gender) { this.gender = gender; }

    public string GetReportedGenre() { return reportedGenre; }
    public void SetReportedGenre(string genre) { this.reportedGenre = genre; }

    public ChordLevel GetCurrentChordLevel() { return this.currentChordLevel; }
    public void SetCurrentChordLevel(ChordLevel level) { this.currentChordLevel = level; }

    /// <summary>
    /// From here the progress accessors store nothing, so values written through them read back as
    /// 0.
    /// </summary>
    public int GetCurrentDailyGoal() { return 0; }
    public void SetCurrentDailyGoal(int goal) { }

    public int GetCurrentStreak() { return 0; }
    public void SetCurrentStreak(int streak) { }

    public int GetBestStreak() { return 0; }
    public void SetBestStreak(int streak) { }

    public double GetLastStreakIncreaseTimestamp() { return 0; }
    public void SetLastStreakIncreaseTimestamp(double timestamp) { }

    /// <summary>
    /// Returned as it was last set; this class never updates it by itself.
    /// </summary>
    public double GetUpdatedAtTimestamp() { return updatedAtTimestamp; }
    public void SetUpdatedAtTimestamp(double timestamp) { this.updatedAtTimestamp = timestamp; }

    public int GetPlayerLevel() { return 0; }
    public void SetPlayerLevel(int level) { }

    public double GetPlayerLevelExperience() { return 0; }
    public void SetPlayerLevelExperience(double exp) { }

    public string GetReportedLevel() { return reportedLevel; }
    public void SetReportedLevel(string level) { this.reportedLevel = level; }


}
