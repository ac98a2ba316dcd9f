/*
 * A lesson listing the chords it requires; new instances start Locked unless another state is
 * passed.
 */
using UnityEngine;

public class OneMinuteLesson : Lesson {
	public string[] requiredChords;

	public OneMinuteLesson(string description, string secondaryText, string[] requiredChords, int id, int stage, State state = Lesson.State.Locked)
	{
		this.stage = stage;
		secondaryInfo = secondaryText;
		this.description = description;
		this.requiredChords = requiredChords;
		this.id = id;
		CurrentState = state;
	}
}
