/// <summary>
/// Lesson tied to a strum pattern by id, locked by default.
/// </summary>
public class StrummingLesson : Lesson
{
    public StrummingLesson(string description, string strumId, int id, int stage, State state = State.Locked)
    {
        this.stage = stage;
        this.description = description;
        this.strumId = strumId;
        this.id = id;
        this.CurrentState = state;
    }
    public string strumId;
}
