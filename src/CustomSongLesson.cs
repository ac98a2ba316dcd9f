/*
 * Lesson that plays a custom song from a named XML file and counts its plays; the constructor
 * starts the count at zero and the state at Locked.
 */
using UnityEngine;


public class CustomSongLesson : Lesson
{

    public int playsDone = 0;
    public string xmlName;

    public CustomSongLesson(string description, string fileName, int id, int stage, State state = State.Locked)
    {
        this.stage = stage;
        this.description = description;
        this.id = id;
        this.CurrentState = state;
        this.playsDone = 0;
        this.xmlName = fileName;
    }
}
