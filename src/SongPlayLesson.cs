/// <summary>
/// Lesson that requires a number of song plays with given chords, counting plays done from 0; it
/// starts locked unless another state is passed.
/// </summary>
public class SongPlayLesson : Lesson
{
    public SongPlayLesson(string description, string secondaryText, int requiredPlays, string[] requiredChords, int id, int stage, State state = State.Locked)
    {
        this.stage = stage;
        this.secondaryInfo = secondaryText;
        this.description = description;
        this.songPlaysRequired = requiredPlays;
        this.requiredChords = requiredChords;
        this.id = id;
        this.CurrentState = state;
        this.playsDone = 0;
    }
    public int songPlaysRequired;
    public string[] requiredChords;
    public int playsDone;
}
