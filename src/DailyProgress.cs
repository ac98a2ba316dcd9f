using System;
using UnityEngine;

/// <summary>
/// Class that holds information on what has been player on a certain day
/// </summary>
[Serializable]
public class DailyProgress {
	public string id;

	public int plays;
	/// <summary>
	/// Unix timestamp out of date day.
	/// </summary>
	public double timestamp;

	/// <summary>
	/// Hold information did player reach the goal set for that day.
	/// </summary>
	public bool reached;

	public double updatedAtTimestamp;
	public string fCUserDataId;

	public DailyProgress CreateFromJson(string json) {
		return JsonUtility.FromJson<DailyProgress>(json);
	}
}
