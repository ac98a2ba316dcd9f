/*
 * Turns pitch readings from a TunerEngine into tuner UI events. Audio buffers go in through
 * Process, Update advances the engine each frame, and the engine's begin, update and end callbacks
 * feed HandlePitch. HandlePitch measures the offset from the target string's open pitch (in
 * automatic mode, from the nearest string) and raises target-string and offset events. It reports
 * in tune only once the offset has stayed within TuningErrorThreshold for longer than
 * InTuneTimeThreshold, and then ignores readings until the freeze time passes. Awake creates the
 * engine that Start subscribes to, and Enter and Exit clear the in-tune tracking.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The logic and state behavior for the tuner widget.
/// </summary>
public class TunerLogic : StateBehaviour {
    /// <summary>
    /// In-tune time threshold.
    /// </summary>
    private const float InTuneTimeThreshold = 0.2f;

    public enum StringSelection { Manual, Automatic }
    public StringSelection StringSelectionMode { get; set; }

    public UnityEventWithInt onTargetStringChanged;
    public UnityEventWithInt onTargetStringChangedManual;
    public UnityEventWithInt onTargetStringSelected;
    public UnityEventWithFloat onTuneOffsetChanged;
    public UnityEventWithBool onTuningStateChanged;
    public UnityEvent onTuningBegan;
    public UnityEvent onTuningEnded;
    public UnityEventWithBool onAllInTuneChanged;

    /// <summary>
    /// Time of the first reading in the current in-tune streak; ResetInTuneState and HandlePitch
    /// overwrite it before it is used to measure a hold.
    /// </summary>
    private float beginTime = float.MaxValue;
    private float tuningFreezeEndTime = 0f;

    private bool isPreviousInTune = false;
    private bool isInTuneState = false; // in-tune state notyet reached
    private bool isTuning = false;
    /// <summary>
    /// Offsets with a magnitude of at most 0.05, in the engine's pitch units, count as in tune.
    /// </summary>
    private const float TuningErrorThreshold = 0.05f;

    /// <summary>
    /// float.MaxValue means no current measurement; it is set in Awake and again after a detection
    /// ends.
    /// </summary>
    public float TuneOffset { get; set; }

    private bool allAreInTune;
    /// <summary>
    /// Raises onAllInTuneChanged on every assignment, even when the value is unchanged.
    /// </summary>
    public bool AllAreInTune {
        set {
            allAreInTune = value;
            onAllInTuneChanged.Invoke(allAreInTune);
        }
    }

    public int TargetString {
        get {
            return targetString;
        }

        // A real change restarts in-tune tracking. In manual mode it also points the engine at the
        // string's open pitch, notifies listeners and clears the in-tune state. In automatic mode
        // the engine gets target 0. onTargetStringSelected fires in manual mode even when the
        // value is the same.
        set {
            Utility.Log.Message("TunerLogic: change target string from " + targetString + " to " + value);
            if (value != targetString) {
                ResetInTuneState();
                targetString = value;
                if (StringSelectionMode == StringSelection.Manual) {
                        engine.SetTarget(PitchForStringIndex(targetString));
                    onTargetStringChangedManual.Invoke(targetString);
                    SetInTuneState(false);
                }
                else {
                        engine.SetTarget(0);
                }
            }

            if (StringSelectionMode == StringSelection.Manual) {
                onTargetStringSelected.Invoke(targetString);
            }
        }
    }
    private int targetString;

    private TunerEngine engine;

    public int SampleRate {
        get {
            return Mathf.RoundToInt(this.engine.SampleRate);
        }

        set {
            Utility.Log.Message("TunerLogic: set sample rate " + value);
            this.engine.SampleRate = value;
        }
    }

    /// <summary>
    /// The duration the tuner freezes when showing the in-tune state.
    /// </summary>
    public float inTuneFreezeDuration { get; set; }

    private static int StringCount {
        get { return ChordService.StringCount; }
    }

    private void Awake() {
        engine = new TunerEngine();
        engine.SampleRate = AudioSettings.outputSampleRate;
        targetString = 0;
        StringSelectionMode = StringSelection.Manual;
        // Starting at float.MaxValue makes the first measured offset always count as a change in
        // HandlePitch.
        TuneOffset = float.MaxValue;
        inTuneFreezeDuration = 1f;
    }

    private void Start() {
        engine.onBeginDetection += OnBeginDetection;
        engine.onUpdateDetection += OnUpdateDetection;
        engine.onEndDetection += OnEndDetection;
    }

    public override void Enter() {
        ResetInTuneState();
        SetInTuneState(false);
    }

    public override void Exit() {
        ResetInTuneState();
        SetInTuneState(false);
        // Ends tuning only if it began, so onTuningEnded is not raised without a matching
        // onTuningBegan.
        if (isTuning) {
            StopTuning();
        }
    }

    protected override void Update() {
        base.Update();
        engine.Update();
    }

    public void Process(float[] data, int channels, int frames) {
        engine.Process(data, channels, frames);
    }

    private void OnBeginDetection(TunerEngine sender, float pitch) {
        // Tuning starts only while this component is enabled; OnUpdateDetection and OnEndDetection
        // act only after a begin has been accepted here.
        if (this.enabled) {
            if (!isTuning) {
                onTuningBegan.Invoke();
                isTuning = true;
            }
            HandlePitch(pitch);
        }
    }

    private void OnUpdateDetection(TunerEngine sender, float pitch) {
        if (isTuning) {
            HandlePitch(pitch);
        }
    }

    private void OnEndDetection(TunerEngine sender, float pitch) {
        if (isTuning) {
            // The final reading marks in tune at once if it is within the threshold, with no hold
            // time. SetInTuneState then starts the freeze and republishes this offset before it is
            // cleared to float.MaxValue.
            TuneOffset = pitch - PitchForStringIndex(TargetString);

            bool inTune = Mathf.Abs(TuneOffset) <= TuningErrorThreshold;

            if (inTune) {
                SetInTuneState(true);
            }

            TuneOffset = float.MaxValue;
            StopTuning();
        }
    }

    private void HandlePitch(float pitch) {
        // While the in-tune freeze lasts, readings leave the offset, target and state untouched.
        if (isInTuneState && Time.time < tuningFreezeEndTime) {
            return;
        }

        int nearestString = TargetString;
        float tuneOffset = float.MaxValue;

        switch (StringSelectionMode) {
            case StringSelection.Manual:
                tuneOffset = pitch - PitchForStringIndex(TargetString);
                break;
            case StringSelection.Automatic:
                // Picks the string whose open pitch is closest. For example, pitch 40.3 against
                // open pitches 40 and 45 gives offsets 0.3 and -4.7, so the first string wins. The
                // comparison is strict, so ties keep the lower index.
                for (int i = 0; i < ChordService.StringCount; i++) {
                    float offset = pitch - PitchForStringIndex(i);
                    if (Mathf.Abs(offset) < Mathf.Abs(tuneOffset)) {
                        tuneOffset = offset;
                        nearestString = i;
                    }
                }
                break;
        }

        // Compared before TuneOffset is overwritten, so the event fires only for a new value.
        bool isTuneOffsetChanged = tuneOffset != TuneOffset;
        TuneOffset = tuneOffset;

        // Only automatic mode can reach this. The setter restarts in-tune tracking and sets engine
        // target 0, but onTargetStringSelected stays silent because it is manual-only.
        if (TargetString != nearestString) {
            TargetString = nearestString;
            onTargetStringChanged.Invoke(TargetString);
        }

        if (isTuneOffsetChanged) {
            onTuneOffsetChanged.Invoke(TuneOffset);
        }

        bool inTune = Mathf.Abs(TuneOffset) <= TuningErrorThreshold;

        if (inTune && !isPreviousInTune) {
            beginTime = Time.time;
        }

        float elapsedTime = Time.time - beginTime;
        // In tune needs the previous reading also in tune and more than 0.2 s since the streak
        // began. Readings at 1.00, 1.10 and 1.25 s report in tune at 1.25, since 0.25 > 0.2. Any
        // out-of-tune reading clears isPreviousInTune and restarts the streak.
        bool isInTune = inTune && isPreviousInTune && elapsedTime > InTuneTimeThreshold;
        SetInTuneState(isInTune);
        isPreviousInTune = inTune;
    }

    /// <summary>
    /// Acts only on a change of state. Entering in tune sets the freeze end time and republishes
    /// the current offset.
    /// </summary>
    private void SetInTuneState(bool isInTune) {
        if (isInTuneState != isInTune) {
            isInTuneState = isInTune;
            onTuningStateChanged.Invoke(isInTune);

            if (isInTune) {
                tuningFreezeEndTime = Time.time + inTuneFreezeDuration;
                onTuneOffsetChanged.Invoke(TuneOffset);
            }
        }
    }

    private void StopTuning() {
        ResetInTuneState();
        onTuningEnded.Invoke();
        isTuning = false;
    }

    /// <summary>
    /// Leaves isInTuneState alone; callers that need it cleared also call SetInTuneState(false).
    /// </summary>
    private void ResetInTuneState() {
        beginTime = Time.time;
        isPreviousInTune = false;
    }

    /// <summary>
    /// Indices run in reverse string order: with 6 strings, index 0 maps to string 5 and index 5 to
    /// string 0, each at fret 0.
    /// </summary>
    private static int PitchForStringIndex(int stringIndex) {
        return ChordService.PitchForFretOnString(ChordService.StringCount - stringIndex - 1, 0);
    }
}
