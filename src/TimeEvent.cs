/// <summary>
/// Something that happens at a position of the song, in bars.
/// </summary>
public class TimeEvent {

	public float barPosition;

}
