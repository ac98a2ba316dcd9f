/// <summary>
/// Lesson tied to a video, starting in the Theory state rather than Locked by default.
/// </summary>
public class TheoryLesson : Lesson
{
    public TheoryLesson(string description, string videoId, string secondaryText, int id, int stage, State state = State.Theory)
    {
        this.stage = stage;
        this.description = description;
        this.secondaryInfo = secondaryText;
        this.videoId = videoId;
        this.id = id;
        this.CurrentState = state;
    }

    public string videoId;
}
