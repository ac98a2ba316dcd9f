/*
 * Lesson built from a description, id and stage, locked by default; the constructor leaves strumId
 * unset.
 */
using UnityEngine;

public class CapoLesson : Lesson {

    public string strumId;

    public CapoLesson(string description, int id, int stage, State state = State.Locked)
    {
        this.stage = stage;
        this.description = description;
        this.id = id;
        CurrentState = state;
    }
}
