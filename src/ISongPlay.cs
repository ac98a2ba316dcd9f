/*
 * One recorded play of a song, as reported to and read from the backend.
 */
public interface ISongPlay
{
    string GetArtist();
    void SetArtist(string artist);
    string GetSongName();
    void SetSongName(string songName);
    string GetGenre();
    void SetGenre(string genre);
    string GetReportedGenre();
    void SetReportedGenre(string genre);
    double GetLength();
    void SetLength(double length);
    double GetPlayedLength();
    void SetPlayedLength(double length);
    double GetPlayedPercentage();
    void SetPlayedPercentage(double percentage);
    string GetGuitarCode();
    void SetGuitarCode(string guitarCode);
    string GetCodeIssuer();
    void SetCodeIssuer(string codeIssuer);
    double GetTimestamp();
    void SetTimestamp(double timestamp);
    string GetInstrumentMake();
    void SetIntrumentMake(string make);
    string GetInstrumentModel();
    void SetInstrumentModel(string model);
    string GetAgeGroup();
    void SetAgeGroup(string ageGroup);
    string GetGender();
    void SetGender(string gender);
    string GetSongId();
    void SetSongId(string songId);
    int GetChordLevel();
    void SetChordLevel(int chordLevel);
    int GetBestStreak();
    void SetBestStreak(int streak);
    int GetAssessment();
    void SetAssessment(int assessment);
    float GetRScore();
    void SetRScore(float rScore);
    string GetChordScores();
    void SetChordScores(string chordScores);
}
