/// <summary>
/// Bit crusher.
/// </summary>
public class Bitcrusher : SignalProcessor {

	//
	// variables
	//
	
	/// <summary>
	/// A input buffer.
	/// </summary>
	public SignalBuffer input = null;
	/// <summary>
	/// Number of bits ( 0(silent) to 16 )
	/// </summary>
	public uint bits = 16;
	/// <summary>
	/// Sample rate ( 0(silent) to 1 )
	/// </summary>
	public float sampleRate = 1;
	/// <summary>
	/// Pre gain ( in dB )
	/// </summary>
	public float preGain;
	private int _downsamplingPointer;
	private Signal temp = new Signal ();
	private Signal hold = new Signal ();

	//
	// constructor
	//

	/// <summary>
	/// Initializes a new instance of the <see cref="Bitcrusher"/> class.
	/// </summary>
	public Bitcrusher () : base () {
		preGain = 0;
	}

/// <summary>
	/// Callback of signal process.
	/// </summary>
	protected override void processSignals (int numSignals) {
		// prepare
		Signal current = input.current;
		float p_preGain = (preGain > -200f) ? ConversionUtils.db2lin (preGain) : 0f; // db to lin
		float p_sampleRate = -39f * sampleRate + 39f;
		int p_bits = (int)System.Math.Pow (2, bits);
		float p_bits_inv = 1f / p_bits;
		// process
		for (int i = 0; i < numSignals; i ++) {
			temp.l = p_preGain * current.l;
			temp.r = p_preGain * current.r;
			
			// downsampling
			if (_downsamplingPointer < p_sampleRate) {
				_downsamplingPointer ++;
			} else {
				hold.l = temp.l;
				hold.r = temp.r;
				_downsamplingPointer = 0;
			}
			
			// bit crushing
			current.l = (int)(hold.l * p_bits) * p_bits_inv;
			current.r = (int)(hold.r * p_bits) * p_bits_inv;
			
			current = current.next;
		}
	}

}
