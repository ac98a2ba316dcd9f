/*
 * Lesson tied to a pluck pattern id; the constructor fills the base fields and starts the state at
 * Locked by default.
 */
using UnityEngine;


public class FingerPickingLesson : Lesson
{
    public string pluckId;

    public FingerPickingLesson(string description, string pluckId, int id, int stage, State state = State.Locked)
    {
        this.stage = stage;
        this.description = description;
        this.pluckId = pluckId;
        this.id = id;
        this.CurrentState = state;
    }
}
