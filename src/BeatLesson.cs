/*
 * Lesson that also lists the chords it requires. It is built locked unless another state is
 * passed, with stage, texts and id set from the arguments.
 */
using UnityEngine;

public class BeatLesson : Lesson{

    public string[] requiredChords;
    public BeatLesson(string description, string secondaryText, string[] requiredChords, int id, int stage, State state = State.Locked)
    {
        this.stage = stage;
        this.secondaryInfo = secondaryText;
        this.description = description;
        this.requiredChords = requiredChords;
        this.id = id;
        CurrentState = state;
    }

}
