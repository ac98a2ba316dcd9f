/// <summary>
/// A processor used for applying a specified filter to the signal.
/// </summary>
public class FilterProcessor<T> : SignalProcessor where T : Filter, new() {
	
	//
	// overview
	//
	
	/**
	 * var eng:AudioEngine = new AudioEngine ();
	 * var fil:FilterProcessor = new FilterProcessor (LPF12);
	 * fil.FilterL.Cutoff = 0.2;
	 * fil.FilterR.Cutoff = 0.2;
	 * eng.connectOutputBuffer (fil.input);
	 */
	
	//
	// variables
	//

	public SignalBuffer input;
	private T filterL;
	private T filterR;
	private bool bypass = false;

	//
	// constructor
	//
	
	public FilterProcessor () {
		filterL = new T ();
		filterR = new T ();
	}
	
	//
	// public
	//

	public T FilterL {
		get {
			return filterL;
		}
	}
		
	public T FilterR {
		get {
			return filterR;
		}
	}

	public void Reset () {
		filterL.Reset ();
		filterR.Reset ();
	}

	public virtual float Cutoff {
		set {
			filterL.Cutoff = value;
			filterR.Cutoff = value;
		}
		get {
			return filterL.Cutoff;
		}
	}
	
	public virtual float SampleRate {
		set {
			filterL.SampleRate = value;
			filterR.SampleRate = value;
		}
		get {
			return filterL.SampleRate;
		}
	}

	public bool Bypass {
		get {
			return bypass;
		}
		set {
			bypass = value;
		}
	}

	//
	// DSP
	//
		
	/// <summary>
	/// Callback of DSP.
	/// </summary>
	protected override void processSignals (int numSignals) {
		if (!bypass) {
			Signal current = input.current;
			for (int i = 0; i < numSignals; i ++) {
				current.l = filterL.Process (current.l);
				current.r = filterR.Process (current.r);
				current = current.next;
			}
		}
	}

}
