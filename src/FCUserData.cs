/*
 * Serializable user profile record holding instrument details, demographics, chord level, daily
 * goal, streaks and level progress in public fields that JsonUtility reads and writes.
 * CreateFromJson parses a JSON string and raises a daily goal below 1 to 1. The other methods are
 * plain getters and setters, one pair for each field, and they carry the IUserData interface. The
 * setters do no checking, so only the JSON path enforces the minimum goal.
 */
using UnityEngine;

[System.Serializable]
public class FCUserData : IUserData {
	public string guitarMake;
	public string guitarModel;
	/// <summary>
	/// Holds the instrument picture as a base64 string, which JsonUtility can serialize as ordinary
	/// text.
	/// </summary>
	public string guitarImageB64;
	public string guitarCode;
	public string codeIssuer;
	public string ageGroup;
	public string gender;
	public string reportedGenre;
	/// <summary>
	/// A record built with new starts at the Hard chord level.
	/// </summary>
	public ChordLevel currentChordLevel = ChordLevel.Hard;
	/// <summary>
	/// A record built with new starts with a goal of one song a day.
	/// </summary>
	public int currentDailyGoal = 1;
	public int currentStreak;
	public int bestStreak;
	/// <summary>
	/// Stored as a double, like the other timestamp fields in this record.
	/// </summary>
	public double lastStreakIncreaseTimestamp;
	public double updatedAtTimestamp;
	public int playerLevel;
	public double playerLevelExperience;
	/// <summary>
	/// A record built with new takes its reported level from the beginner constant on
	/// PianokeUserData.
	/// </summary>
	public string reportedLevel = PianokeUserData.UserLevelBeginner;

	public static FCUserData CreateFromJson(string json) {
		var returnValue = JsonUtility.FromJson<FCUserData>(json);
		// A stored goal of 0 or -2 loads as 1, so a reached goal always needs at least one play.
		if (returnValue.currentDailyGoal < 1) {
			returnValue.currentDailyGoal = 1;
		}
		return returnValue;
	}

	public string GetInstrumentMake() {
		return guitarMake;
	}
	public void SetInstrumentMake(string make) {
		this.guitarMake = make;
	}

	public string GetInstrumentModel() {
		return guitarModel;
	}
	public void SetInstrumentModel(string model) {
		this.guitarModel = model;
	}

	public string GetInstrumentImageB64() {
		return guitarImageB64;
	}
	public void SetInstrumentImageB64(string img) {
		this.guitarImageB64 = img;
	}

	public string GetGuitarCode() {
		return guitarCode;
	}
	public void SetGuitarCode(string code) {
		this.guitarCode = code;
	}

	public string GetCodeIssuer() {
		return codeIssuer;
	}
	public void SetCodeIssuer(string issuer) {
		this.codeIssuer = issuer;
	}

	public string GetAgeGroup() {
		return ageGroup;
	}
	public void SetAgeGroup(string ageGroup) {
		this.ageGroup = ageGroup;
	}

	public string GetGender() {
		return gender;
	}
	public void SetGender(string gender) {
		this.gender = gender;
	}

	public string GetReportedGenre() {
		return reportedGenre;
	}
	public void SetReportedGenre(string genre) {
		this.reportedGenre = genre;
	}

	public ChordLevel GetCurrentChordLevel() {
		return currentChordLevel;
	}
	public void SetCurrentChordLevel(ChordLevel level) {
		this.currentChordLevel = level;
	}

	public int GetCurrentDailyGoal() {
		return currentDailyGoal;
	}
	public void SetCurrentDailyGoal(int goal) {
		// No lower bound is applied here, unlike CreateFromJson.
		this.currentDailyGoal = goal;
	}

	public int GetCurrentStreak() {
		return currentStreak;
	}
	public void SetCurrentStreak(int streak) {
		this.currentStreak = streak;
	}

	public int GetBestStreak() {
		return bestStreak;
	}
	public void SetBestStreak(int streak) {
		this.bestStreak = streak;
	}

	public double GetLastStreakIncreaseTimestamp() {
		return lastStreakIncreaseTimestamp;
	}
	public void SetLastStreakIncreaseTimestamp(double timestamp) {
		this.lastStreakIncreaseTimestamp = timestamp;
	}

	public double GetUpdatedAtTimestamp() {
		return updatedAtTimestamp;
	}
	public void SetUpdatedAtTimestamp(double timestamp) {
		this.updatedAtTimestamp = timestamp;
	}

	public int GetPlayerLevel() {
		return playerLevel;
	}
	public void SetPlayerLevel(int level) {
		this.playerLevel = level;
	}

	public double GetPlayerLevelExperience() {
		return playerLevelExperience;
	}
	public void SetPlayerLevelExperience(double exp) {
		this.playerLevelExperience = exp;
	}

	public string GetReportedLevel() {
		return reportedLevel;
	}
	public void SetReportedLevel(string level) {
		this.reportedLevel = level;
	}
}
