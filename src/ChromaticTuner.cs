/*
 * Turns pitch readings from a TunerEngine into target-note, offset and in-tune events for a tuner
 * that runs as a state. Audio goes to the engine through Process, and Update calls engine.Update
 * every frame. The engine's begin, update and end detection callbacks drive HandlePitch and
 * StopTuning, all sharing the target, offset and in-tune fields. HandlePitch measures the error
 * against a fixed note or the nearest semitone and declares the tuner in tune only after readings
 * have stayed within 0.05 semitone for more than 0.2 s. It then ignores input for
 * inTuneFreezeDuration. Enter and Exit reset this tracking.
 */
using UnityEngine;
using UnityEngine.Events;
using JetBrains.Annotations;

/// <summary>
/// Top-level component for a chromatic tuner.
/// </summary>
public class ChromaticTuner : StateBehaviour
{
	/// <summary>
	/// The specification of target pitch selection.
	/// </summary>
	public enum TargetPitchSelection
	{
		/// <summary>
		/// The target pitch is fixed.
		/// </summary>
		Manual,

		/// <summary>
		/// The target pitch is set to the nearest stemdard pitch.
		/// </summary>
		Automatic,
	}

	/// <summary>
	/// A threshold of the duration in seconds during which the input pitch must be within the tolerance.
	/// </summary>
	private const float InTuneTimeThreshold = 0.2f;

	/// <summary>
	/// onTargetPitchChanged is raised only from HandlePitch, not from the TargetPitch setter.
	/// onTuneOffsetChanged is raised when the error changes and again on entering the in-tune
	/// state. onTuningStateChanged is raised only when the in-tune flag flips.
	/// </summary>
	public UnityEventWithInt onTargetPitchChanged;
	public UnityEventWithFloat onTuneOffsetChanged;
	public UnityEventWithBool onTuningStateChanged;
	public UnityEvent onTuningBegan;
	public UnityEvent onTuningEnded;

	/// <summary>
	/// The time in seconds that should freeze the automatic pitch decision.
	/// </summary>
	private float tuningFreezeEndTime;

	/// <summary>
	/// If the previous input pitch was in tolerance, it is <c>true</c>.
	/// </summary>
	private bool isPreviousInTune;
	
	/// <summary>
	/// If the input pitch is within the tolerance, it is <c>true</c>.
	/// </summary>
	private bool isInTuneState;

	/// <summary>
	/// If tuning is in progress, it is <c>true</c>. Otherwise, it is <c>false</c>.
	/// </summary>
	private bool isTuning;

	/// <summary>
	/// A threshold of pitch error in semitone considered to be an in-tune state.
	/// </summary>
	private const float TuningErrorThreshold = 0.05f;

	/// <summary>
	/// The last detected pitch in semitone. It should be integral.
	/// </summary>
	private int targetPitch;

	/// <summary>
	/// An instance of the expeirnemtal tuner pitch engine.
	/// </summary>
	private TunerEngine engine;

	/// <summary>
	/// The time in seconds that the input pitch went into the tolerance.
	/// </summary>
	private float beginTime = float.MaxValue;

	/// <summary>
	/// Specifies if the tuner should select target pitch automatically.
	/// </summary>
	public TargetPitchSelection TargetPitchSelectionMode { get; set; }

	/// <summary>
	/// The error of the input pitch in semitone. It is <c>float.MaxValue</c> when the input pitch is ignored.
	/// </summary>
	public float TuneOffset { get; set; }

	/// <summary>
	/// The pitch used to determine the tone of the bell to be played.
	/// 
	/// The value is affected by the property, <c>TargetPitchSelectionMode</c>.
	/// </summary>
	[UsedImplicitly]
	public int TargetPitch
	{
		get => targetPitch;
		// A changed value clears stability tracking, so a new note must earn the in-tune state
		// from scratch. The engine receives the pitch itself only in Manual mode and receives 0 in
		// Automatic. An equal value only logs. The setter needs the engine, so it can't be used
		// before Awake.
		set
		{
			Utility.Log.Message($"TunerLogic: change target string from {targetPitch} to {value}");
			if (value != targetPitch)
			{
				ResetInTuneState();
				targetPitch = value;
				if (TargetPitchSelectionMode == TargetPitchSelection.Manual)
				{
					engine.SetTarget(targetPitch);
				}
				else
				{
					engine.SetTarget(0);
				}
			}
		}
	}

	/// <summary>
	/// The sampling rate of the audio input and output.
	/// </summary>
	[UsedImplicitly]
	public int SampleRate
	{
		// The engine's rate is rounded to the nearest integer when read back.
		get => Mathf.RoundToInt(engine.SampleRate);
		set
		{
			Utility.Log.Message($"TunerLogic: set sample rate {value}");
			engine.SampleRate = value;
		}
	}

	/// <summary>
	/// The duration in seconds, after which the input becomes avaliable once the pitch is in tune.
	/// </summary>
	[UsedImplicitly]
	public float inTuneFreezeDuration { get; set; }

	/// <summary>
	/// Handler to update the tuner logic based upon input data.
	/// </summary>
	/// <param name="data"> The interleaved array of audio data. </param>
	/// <param name="channels"> The number of channels of the audio data. </param>
	/// <param name="frames"> The number of frames of the audio data. </param>
	[UsedImplicitly]
	public void Process(float[] data, int channels, int frames)
	{
		// The samples go straight to the engine; this component does no analysis of its own.
		engine.Process(data, channels, frames);
	}

	/// <summary>
	/// Called by Unity on initialisation.
	/// </summary>
	private void Awake()
	{
		// The engine is built in Awake, so Start can subscribe to it. It starts at the output
		// sample rate.
		engine = new TunerEngine
		{
			SampleRate = AudioSettings.outputSampleRate
		};
		TargetPitchSelectionMode = TargetPitchSelection.Automatic;
		targetPitch = 0;
		// float.MaxValue marks that there is no valid reading yet.
		TuneOffset = float.MaxValue;
		inTuneFreezeDuration = 1.0f;
	}

	/// <summary>
	/// Called by Unity on start up.
	/// </summary>
	private void Start()
	{
		engine.onBeginDetection += OnBeginDetection;
		engine.onUpdateDetection += OnUpdateDetection;
		engine.onEndDetection += OnEndDetection;
	}

	/// <summary>
	/// Called when tuning begins.
	/// </summary>
	public override void Enter()
	{
		// SetInTuneState(false) raises onTuningStateChanged only if the tuner was in tune.
		ResetInTuneState();
		SetInTuneState(false);
	}

	/// <summary>
	/// Called when tuning is done.
	/// </summary>
	public override void Exit()
	{
		ResetInTuneState();
		SetInTuneState(false);
		// This ends an open session so that listeners receive onTuningEnded.
		if (isTuning)
		{
			StopTuning();
		}
	}

	/// <summary>
	/// Called every frame.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		engine.Update();
	}

	/// <summary>
	/// Called when the sender has detected a pitch.
	/// </summary>
	/// <param name="sender"> The <c>TunerEngine</c> that detected a <c>pitch</c>. </param>
	/// <param name="pitch"> The detected pitch in semitone. </param>
	private void OnBeginDetection(TunerEngine sender, float pitch)
	{
		// Only the begin handler checks enabled. The update and end handlers check isTuning, so a
		// session that has started runs to its end even if the component is disabled.
		if (enabled)
		{
			if (!isTuning)
			{
				onTuningBegan.Invoke();
				isTuning = true;
			}
			HandlePitch(pitch);
		}
	}

	/// <summary>
	/// Called when the sender has update the pitch.
	/// </summary>
	/// <param name="sender"> The <c>TunerEngine</c> that has update its pitch. </param>
	/// <param name="pitch"> The updated pitch in semitone. </param>
	private void OnUpdateDetection(TunerEngine sender, float pitch)
	{
		if (isTuning)
		{
			HandlePitch(pitch);
		}
	}

	/// <summary>
	/// Called when the sender has stopped detecting the pitch.
	/// </summary>
	/// <param name="sender"> The <c>TunerEngine</c> that has stopped updating. </param>
	/// <param name="pitch"> The last updated pitch in semitone. </param>
	private void OnEndDetection(TunerEngine sender, float pitch)
	{
		if (isTuning)
		{
			// The final reading skips the 0.2 s stability wait. For example, pitch 60.04 against
			// target 60 gives 0.04, which is within 0.05, so the tuner goes straight into the
			// in-tune state. SetInTuneState broadcasts this real offset before it is replaced by
			// float.MaxValue.
			TuneOffset = pitch - TargetPitch;
			var isInTune = Mathf.Abs(TuneOffset) <= TuningErrorThreshold;
			if (isInTune)
			{
				SetInTuneState(true);
			}
			// The float.MaxValue reset is not broadcast. StopTuning leaves isInTuneState as it is,
			// so an in-tune result and its freeze window carry into the next session.
			TuneOffset = float.MaxValue;
			StopTuning();
		}
	}

	/// <summary>
	/// Handler for inputted pitch.
	/// </summary>
	/// <param name="pitch"> Inputted pitch in semitone. </param>
	private void HandlePitch(float pitch)
	{
		// Input is dropped only while the tuner is in tune and before tuningFreezeEndTime. After
		// that, readings are handled normally again.
		var isFreesing = isInTuneState && Time.time < tuningFreezeEndTime;
		if (isFreesing)
		{
			// Ignore the input and exit while the time is in in-tune freeze duration.
			return;
		}

		var target = TargetPitch;
		// Invalid pitch is set to error.
		var error = float.MaxValue;
		// Evaluate error and target pitches.
		switch (TargetPitchSelectionMode)
		{
			// In Manual mode the error can be any size, for example 62.3 against 60 gives 2.3.
			case TargetPitchSelection.Manual:
				error = pitch - TargetPitch;
				break;
			case TargetPitchSelection.Automatic:
				// In Automatic mode, 60.03 rounds to 60 with error 0.03, so the error always stays
				// within ±0.5.
				target = Mathf.RoundToInt(pitch);
				error = pitch - target;
				break;
		}

		// Update tune offset if it changes.
		var hasOffsetChange = error != TuneOffset;
		TuneOffset = error;

		// Update target pitch if it changes.
		if (TargetPitch != target)
		{
			// The setter resets isPreviousInTune, so moving to another note always restarts the
			// stability timer below.
			TargetPitch = target;
			onTargetPitchChanged.Invoke(target);
		}

		// Call events
		if (hasOffsetChange)
		{
			onTuneOffsetChanged.Invoke(TuneOffset);
		}

		// Update in-tune state.
		var isInTune = Mathf.Abs(TuneOffset) <= TuningErrorThreshold;
		// The timer starts on the first in-tune reading. For example, with the first in-tune
		// reading at 1.00 s and the next at 1.25 s, 0.25 > 0.2, so the state becomes stable. Any
		// reading out of tolerance drops the state again.
		if (isInTune && !isPreviousInTune)
		{
			beginTime = Time.time;
		}
		var inTuneTime = Time.time - beginTime;
		var isInTuneStable = isInTune && isPreviousInTune && inTuneTime > InTuneTimeThreshold;
		SetInTuneState(isInTuneStable);

		// This is stored after the state update, so the next call compares against this reading.
		isPreviousInTune = isInTune;
	}

	/// <summary>
	/// Toggle the in-tune state to the specified <c>isInTune</c>.
	/// </summary>
	/// <param name="isInTune"> If the current inputted pitch is in tuned state, it is <c>true</c>. </param>
	private void SetInTuneState(bool isInTune)
	{
		// Entering the in-tune state at time 10.0 with the default duration of 1.0 freezes input
		// until 11.0. The offset is re-sent so the display shows the settled value.
		if (isInTuneState != isInTune)
		{
			isInTuneState = isInTune;
			onTuningStateChanged.Invoke(isInTune);
			if (isInTune)
			{
				tuningFreezeEndTime = Time.time + inTuneFreezeDuration;
				onTuneOffsetChanged.Invoke(TuneOffset);
			}
		}
	}

	/// <summary>
	/// Call <c>onTuningEnded</c>event and reset <c>isTuning</c> flag.
	/// </summary>
	private void StopTuning()
	{
		// Only stability tracking is cleared here, not isInTuneState. Callers such as Exit clear
		// that themselves first.
		ResetInTuneState();
		onTuningEnded.Invoke();
		isTuning = false;
	}

	/// <summary>
	/// Reset the time that the input pitch went into tolerance and the tune state.
	/// </summary>
	private void ResetInTuneState()
	{
		// With isPreviousInTune false, the next in-tune reading resets beginTime again.
		beginTime = Time.time;
		isPreviousInTune = false;
	}
}
