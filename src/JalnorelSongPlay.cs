/*
 * Holds one serializable record of a song play, with public fields that Unity's JsonUtility can
 * read and write, and exposes them through get/set pairs for ISongPlay. The instrument make and
 * model accessors are backed by the ukeMake and ukeModel fields. GetSongId turns legacy ids into
 * catalog ids through SongIdMigration. Best streak and assessment hold no data: their getters
 * return 0 and their setters discard the value.
 */
using System;
using UnityEngine;

[Serializable]
public class JalnorelSongPlay : ISongPlay
{
    public string artist;

    public string songName;

    public string genre;

    public string reportedGenre;

    public double length;

    public double playedLength;

    public double playedPercentage;

    /// <summary>
    /// A float, unlike the double length and timing fields; GetRScore and SetRScore keep it as
    /// float.
    /// </summary>
    public float rScore;

    public string chordScores;

    public string guitarCode;

    public string codeIssuer;

    public double timestamp;

    public string ukeMake;

    public string ukeModel;

    public string ageGroup;

    public string gender;

    public string songId;

    /// <summary>
    /// The chord level is kept as a plain int, not the ChordLevel enum used by the user data.
    /// </summary>
    public int chordLevel;

    public JalnorelSongPlay()
    {

    }
    public string GetArtist() { return artist; }
    public void SetArtist(string artist) { this.artist = artist; }

    public string GetSongName() { return songName; }
    public void SetSongName(string songName) { this.songName = songName; }

    public string GetGenre() { return genre; }
    public void SetGenre(string genre) { this.genre = genre; }

    public string GetReportedGenre() { return reportedGenre; }
    public void SetReportedGenre(string genre) { this.reportedGenre = genre; }

    public double GetLength() { return length; }
    public void SetLength(double length) { this.length = length; }

    public double GetPlayedLength() { return playedLength; }
    public void SetPlayedLength(double length) { this.playedLength = length; }

    public double GetPlayedPercentage() { return playedPercentage; }
    public void SetPlayedPercentage(double percentage) { this.playedPercentage = percentage; }

    public string GetGuitarCode() { return guitarCode; }
    public void SetGuitarCode(string guitarCode) { this.guitarCode = guitarCode; }

    public string GetCodeIssuer() { return codeIssuer; }
    public void SetCodeIssuer(string codeIssuer) { this.codeIssuer = codeIssuer; }

    public double GetTimestamp() { return timestamp; }
    public void SetTimestamp(double timestamp) { this.timestamp = timestamp; }

    /// <summary>
    /// Make and model are serialized under the ukeMake and ukeModel keys even though the accessors
    /// use instrument names.
    /// </summary>
    public string GetInstrumentMake() { return ukeMake; }
    public void SetIntrumentMake(string make) { this.ukeMake = make; }

    public string GetInstrumentModel() { return ukeModel; }
    public void SetInstrumentModel(string model) { this.ukeModel = model; }

    public string GetAgeGroup() { return ageGroup; }
    public void SetAgeGroup(string ageGroup) { this.ageGroup = ageGroup; }

    public string GetGender() { return gender; }
    public void SetGender(string gender) { this.gender = gender; }

    /// <summary>
    /// Ids found in the legacy map come back translated, and all others come back as stored;
    /// because SetSongId stores the raw value, reading an id back can return a different string
    /// from the one set.
    /// </summary>
    public string GetSongId()
    {
        if (SongIdMigration.LegacySongXmlIdToCatalogSongId.ContainsKey(songId))
        {
            return SongIdMigration.LegacySongXmlIdToCatalogSongId[songId];
        }
        return songId;
    }

    public void SetSongId(string songId) { this.songId = songId; }

    public int GetChordLevel() { return chordLevel; }
    public void SetChordLevel(int chordLevel) { this.chordLevel = chordLevel; }

    // Not implemented here.
    public int GetBestStreak() { return 0; }
    /// <summary>
    /// The passed streak is dropped, so a later GetBestStreak still returns 0.
    /// </summary>
    public void SetBestStreak(int streak) { }

    /// <summary>
    /// Assessment is not stored either: reads give 0 and writes do nothing.
    /// </summary>
    public int GetAssessment() { return 0; }
    public void SetAssessment(int assessment) { }

    public float GetRScore() { return rScore; }
    public void SetRScore(float rScore) { this.rScore = rScore; }

    public string GetChordScores() { return chordScores; }
    public void SetChordScores(string chordScores) { this.chordScores = chordScores; }

}
