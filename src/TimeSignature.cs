public class TimeSignature
{
	public int beats;
	public int type;

	public TimeSignature(int beats, int type)
	{
		this.beats = beats;
		this.type = type;
	}

	// Quarter-note beats in one measure, e.g. 3 for 6/8.
	public float BeatsPerMeasure
	{
		get { return 4f * beats / type; }
	}
}
