/*
 * Serializable ukulele user profile implementing IUserData. Instrument details, player info, chord
 * level, timestamps and player level are held in public fields behind get and set methods.
 * CreateFromJson builds an instance from JSON with JsonUtility. This type does not keep daily goal
 * or streak values.
 */
using UnityEngine;

[System.Serializable]
public class UkeUserData : IUserData {
    
    public string ukeMake;
    public string ukeModel;
    /// <summary>
    /// Image data is held as one string and passed through unchanged.
    /// </summary>
    public string ukeImageB64;
    public string guitarCode;
    public string codeIssuer;

    public string ageGroup;
    public string gender;

    public string reportedGenre;
    public string reportedLevel;

    /// <summary>
    /// Objects created with new start at ChordLevel.Hard.
    /// </summary>
    public ChordLevel currentChordLevel = ChordLevel.Hard;

    public double lastStreakIncreaseTimestamp;
    public double updatedAtTimestamp;

    public int playerLevel;
    public double playerLevelExperience;

    /// <summary>
    /// JsonUtility fills the public fields from the JSON, and the result is returned as is.
    /// </summary>
    public static UkeUserData CreateFromJson(string json)
    {
        UkeUserData data = JsonUtility.FromJson<UkeUserData>(json);
        return data;
    }

    /// <summary>
    /// Instrument make, model and image live in the uke fields.
    /// </summary>
    public string GetInstrumentMake()
    {
        return ukeMake;
    }

    public void SetInstrumentMake(string make)
    {
        ukeMake = make;
    }

    public string GetInstrumentModel()
    {
        return ukeModel; 
    }

    public void SetInstrumentModel(string model)
    {
        ukeModel = model;
    }

    public string GetInstrumentImageB64()
    {
        return ukeImageB64;
    }

    public void SetInstrumentImageB64(string img)
    {
        ukeImageB64 = img;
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
        reportedGenre = genre;
    }

    public ChordLevel GetCurrentChordLevel()
    {
        return currentChordLevel;
    }

    public void SetCurrentChordLevel(ChordLevel level)
    {
        currentChordLevel = level;
    }

    /// <summary>
    /// Daily goal, current streak and best streak are not stored. Their getters return 0 and their
    /// setters discard the value, so IUserData callers always read 0 from this type.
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

    /// <summary>
    /// Unlike the streak counts, the last streak increase time is kept and serialized.
    /// </summary>
    public double GetLastStreakIncreaseTimestamp()
    {
        return this.lastStreakIncreaseTimestamp;
    }

    public void SetLastStreakIncreaseTimestamp(double timestamp)
    {
        this.lastStreakIncreaseTimestamp = timestamp;
    }

    /// <summary>
    /// updatedAtTimestamp is stored as given; nothing in this type updates it when other fields
    /// change.
    /// </summary>
    public double GetUpdatedAtTimestamp()
    {
        return this.updatedAtTimestamp;
    }

    public void SetUpdatedAtTimestamp(double timestamp)
    {
        this.updatedAtTimestamp = timestamp;
    }

    /// <summary>
    /// Player level and its experience are independent fields; setting one does not change the
    /// other.
    /// </summary>
    public int GetPlayerLevel()
    {
        return this.playerLevel;
    }

    public void SetPlayerLevel(int level)
    {
        this.playerLevel = level;
    }

    public double GetPlayerLevelExperience()
    {
        return this.playerLevelExperience;
    }

    public void SetPlayerLevelExperience(double exp)
    {
        this.playerLevelExperience = exp;
    }

    public string GetReportedLevel()
    {
        return this.reportedLevel;
    }

    public void SetReportedLevel(string level)
    {
        this.reportedLevel = level;
    }
}
