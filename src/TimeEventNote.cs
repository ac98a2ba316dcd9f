/// <summary>
/// A note: MIDI note number, velocity (0 to 1) and length in bars.
/// </summary>
public class TimeEventNote : TimeEvent {

	public float barDuration;
	public int note;
	public float velocity;

}
