using UnityEngine;

/// <summary>
/// It is a class for processing a signal of selected output buffer.
/// </summary>
public class Fader : SignalProcessor {

	//
	// variables
	//
	
	/// <summary>
	/// A input buffer that is connected with a instance of AudioEngine.
	/// </summary>
	public SignalBuffer input = null;
	private float level;
	private float target;
	private float step;
	private bool bypass = false;
	private float time = 10f;
	
	//
	// constructor
	//
	
	public Fader () {
		UpdateStepValue();
	}
	
	public void Reset () {
		level = target;
		step = 0;
	}
	
	public float Target {
		get {
			return target;
		}
		set {
			target = value;
			UpdateStepValue ();
		}
	}
	
	public float Level {
		get {
			return level;
		}
		set {
			level = value;
			UpdateStepValue ();
		}
	}

	public float Time {
		get {
			return time;
		}
		set {
			time = value;
			UpdateStepValue ();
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

	/// <summary>
	/// Callback as eacu frame.
	/// </summary>
	protected override void processSignals (int numSignals) {
		Signal current = input.current;
		for (int i = 0; i < numSignals; i ++) {
			// update level
			if (Mathf.Abs (target - level) <= Mathf.Abs (step)) {
				level = target;
				step = 0f;
			} else {
				level += step;
			}
			
			if (!bypass) {
				// apply level
				current.l *= level;
				current.r *= level;
			}
			
			current = current.next;
		}
	}

	private void UpdateStepValue () {
		float calculationSeconds = 0.001f * time;
		float totalStepCount = calculationSeconds * Constants.samplingRate;
		step = (target - level) / totalStepCount;
	}

}
