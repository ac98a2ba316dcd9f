/// <summary>
/// One sounding note of a PolySynth.
/// </summary>
public interface IPolySynthVoice {

	void start (TimeEvent evt);

	void stop ();

	/// <summary>
	/// Adds numSignals frames of the voice from current on; true once the voice has finished.
	/// </summary>
	bool processAdd (Signal current, int numSignals);

	void dispose ();

	void reset ();

}
