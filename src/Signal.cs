/// <summary>
/// One stereo frame; the frames of a SignalBuffer are linked into a ring through next.
/// </summary>
public class Signal {

	public float l;
	public float r;
	public Signal next;

}
