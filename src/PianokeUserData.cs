/*
 * Holds a user's profile (instrument, demographics, reported skill level, chord level and an
 * update timestamp) in public fields that JsonUtility maps to and from JSON, and exposes them
 * through the IUserData getter and setter pairs. Values pass straight through without checks. Some
 * interface members keep no state here: their getters return a fixed zero or empty value, and
 * their setters store nothing.
 */
using System;
using UnityEngine;

[System.Serializable]
public class PianokeUserData : IUserData
{
    /// <summary>
    /// These are the intended values for reportedLevel, but SetReportedLevel stores any string
    /// without comparing it to them.
    /// </summary>
    public const string UserLevelBeginner = "Beginner";
    public const string UserLevelBeginnerPlus = "Beginner+";
    public const string UserLevelIntermediate = "Intermediate";
    public const string UserLevelAdvanced = "Advanced";

    public string pianoMake;
    public string pianoModel;
    public string guitarCode;
    public string codeIssuer;
    public string ageGroup;
    public string gender;
    public string reportedGenre;
    public double updatedAtTimestamp;
    /// <summary>
    /// A newly constructed instance starts at the beginner level with the Hard chord level.
    /// </summary>
    public string reportedLevel = UserLevelBeginner;
    public ChordLevel currentChordLevel = ChordLevel.Hard;

    public PianokeUserData() { }

    /// <summary>
    /// JsonUtility matches JSON keys to the public field names above, so renaming a field changes
    /// which key it is read from.
    /// </summary>
    public static PianokeUserData CreateFromJson(string json)
    {
        return JsonUtility.FromJson<PianokeUserData>(json);
    }
        
    /// <summary>
    /// The instrument make and model live in the piano-named fields, so the instrument accessors
    /// and the JSON keys pianoMake and pianoModel refer to the same data.
    /// </summary>
    public string GetInstrumentMake()
    {
        return pianoMake;
    }

    public void SetInstrumentMake(string make)
    {
        pianoMake = make;
    }

    public string GetInstrumentModel()
    {
        return pianoModel;
    }

    public void SetInstrumentModel(string model)
    {
        pianoModel = model;
    }

    /// <summary>
    /// No image is kept: this returns an empty string whatever was passed to the setter.
    /// </summary>
    public string GetInstrumentImageB64()
    {
        return string.Empty;
    }

    public void SetInstrumentImageB64 (string img)
    {

    }
    
    public string GetGuitarCode()
    {
        return guitarCode;
    }

    public void SetGuitarCode(string code)
    {
        guitarCode = code;
    }

    public string GetCodeIssuer()
    {
        return codeIssuer;
    }

    public void SetCodeIssuer(string issuer)
    {
        codeIssuer = issuer;
    }

    public string GetAgeGroup()
    {
        return ageGroup;
    }

    public void SetAgeGroup(string ageGroup)
    {
        this.ageGroup = ageGroup;
    }

    public string GetGender()
    {
        return gender;
    }

    public void SetGender(string gender)
    {
        this.gender = gender;
    }

    public string GetReportedGenre()
    {
        return reportedGenre;
    }

    public void SetReportedGenre(string genre)
    {
        this.reportedGenre = genre;
    }

    public ChordLevel GetCurrentChordLevel ()
    {
        return currentChordLevel;
    }

    public void SetCurrentChordLevel (ChordLevel level)
    {
        currentChordLevel = level; 
    }

    /// <summary>
    /// Daily goal, streaks, player level and experience are not stored, so these getters return
    /// zero even after their setters are called.
    /// </summary>
    public int GetCurrentDailyGoal()
    {
        return 0;
    }

    public void SetCurrentDailyGoal(int goal)
    {

    }

    public int GetCurrentStreak()
    {
        return 0;
    }

    public void SetCurrentStreak(int streak)
    {

    }

    public int GetBestStreak()
    {
        return 0;
    }

    public void SetBestStreak(int streak)
    {
    }

    public double GetLastStreakIncreaseTimestamp()
    {
        return 0;
    }

    public void SetLastStreakIncreaseTimestamp(double timestamp)
    {

    }

    public double GetUpdatedAtTimestamp()
    {
        return updatedAtTimestamp;
    }

    public void SetUpdatedAtTimestamp (double timestamp)
    {
        updatedAtTimestamp = timestamp;
    }

    public int GetPlayerLevel()
    {
        return 0;
    }

    public void SetPlayerLevel(int level)
    {
    }

    public double GetPlayerLevelExperience()
    {
        return 0;
    }

    public void SetPlayerLevelExperience(double exp)
    {
    }

    public string GetReportedLevel()
    {
        return reportedLevel;
    }

    /// <summary>
    /// Each change is written to the Unity log before it is stored.
    /// </summary>
    public void SetReportedLevel(string level)
    {
        Debug.Log("Set reported level to " + level + "\n");
        reportedLevel = level;
    }
}
