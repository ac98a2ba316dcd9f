/// <summary>
/// Lesson that plays a video and names the chord it unlocks; it starts locked unless another state
/// is passed.
/// </summary>
public class VideoLesson : Lesson
{
    public VideoLesson(string description, string videoId, string unlockedChord, string secondaryText, int id, int stage, State state = State.Locked)
    {
        this.stage = stage;
        this.description = description;
        this.secondaryInfo = secondaryText;
        this.videoId = videoId;
        this.id = id;
        this.CurrentState = state;
        this.unlockedChord = unlockedChord;
    }
    public string videoId;
    public string unlockedChord;
}
