/*
 * Base data for a lesson: its state, texts, stage and numeric id.
 */
using UnityEngine;

public abstract class Lesson {
	public enum State {
		Done,
		Open,
		Locked,
		Theory
	}

	public State CurrentState;
	public string description;
	public string secondaryInfo;
	public int stage;
	public int id;

}
