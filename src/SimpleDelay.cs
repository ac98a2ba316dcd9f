public class SimpleDelay : SignalProcessor {

	//
	// overview
	//

	/// <remarks>
	///  eg.
	/// var eng:AudioEngine = new AudioEngine ();
	/// var delay:SimpleDelay = new SimpleDelay (delayOffset, wetLevel, feedback);
	/// eng.connectOutputBuffer (delay.input);
	/// </remarks>
	
	//
	// variables
	//
	
	/// <summary>
	/// A input buffer.
	/// </summary>
	public SignalBuffer input = null;
	private const int delaySize = 44099;
	private readonly SignalBuffer delayLine;
	private int _delayOffset;
	private float _wetLevel;
	private float _feedback;
	private int _writeIndex;
	
	//
	// constructor
	//
	
	/// <summary>
	/// Initializes a new instance of the <see cref="SimpleDelay"/> class.
	/// </summary>
	/// <param name='delayOffset'>
	/// Delay offset. (0 to 44098)
	/// </param>
	/// <param name='wetLevel'>
	/// Wet level. (0 to 1)
	/// </param>
	/// <param name='feedback'>
	/// Feedback. (0 to 1, beyond 0.9 it will be likely to exceed 1 which is dangerous actually)
	/// </param>
	public SimpleDelay (int delayOffset, float wetLevel, float feedback) {
		// check the parameter
		if (delayOffset >= delaySize) {
			throw new System.ArgumentOutOfRangeException();
		}
		
		_delayOffset = delayOffset;
		_wetLevel = wetLevel;
		_feedback = feedback;
		delayLine = new SignalBuffer (delaySize);
		_writeIndex = 0;
	}

    /// <summary>
    /// Signal process of this block.
    /// </summary>
    protected override void processSignals(int numSignals) {
        Signal dry = null; // read
        Signal wet = null; // write
        Signal current = input.current;
        for (int i = 0; i < numSignals; i++) {
            // signal processing
            dry = delayLine.getSignalAt(_writeIndex - _delayOffset);
            wet = delayLine.getSignalAt(_writeIndex);

            // dry to wet
            wet.l = current.l;
            wet.r = current.r;

            // feedback
            wet.l += dry.l * _feedback;
            wet.r += dry.r * _feedback;
            // apply
            current.l += dry.l * _wetLevel;
            current.r += dry.r * _wetLevel;

            if (++_writeIndex == delaySize)
                _writeIndex = 0;

            current = current.next;
        }
    }
}
