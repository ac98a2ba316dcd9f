using System.Collections.Generic;

// The outcome of playing a song's chords: each expected chord with whether it was detected.
public class SongPlayResult
{
	public interface IResult
	{
		float Score { get; }

		int DetectedCount { get; }
		int TotalCount { get; }
	}

	public class Chord
	{
		public string name;
		public float position;
		public float length;
		public bool isDetected;
		public bool isCounted;
		public bool isFinished;
		public List<float> excess = new List<float>(); // pitches heard beyond the chord's own

		public Chord(string name, float position, float length)
		{
			this.name = name;
			this.position = position;
			this.length = length;
		}
	}

	private class Result : IResult
	{
		public float Score { get { return TotalCount == 0 ? 0f : (float)DetectedCount / TotalCount; } }

		public int DetectedCount { get; set; }
		public int TotalCount { get; set; }
	}

	// Counts the chords the player got to and those of them that were detected.
	public static IResult ResultForTrajectory(IList<Chord> trajectory)
	{
		var result = new Result();
		foreach (var chord in trajectory) {
			if (chord.isCounted) {
				result.TotalCount++;
				if (chord.isDetected) {
					result.DetectedCount++;
				}
			}
		}
		return result;
	}
}
