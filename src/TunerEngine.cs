/*
 * Turns a stream of audio blocks into a smoothed pitch value and begin, update and end detection
 * events. Process resamples the first channel to the analysis rate and appends it to a ring
 * buffer. Update runs Analyze at most about AnalysisFrameRate times a second and then ticks the
 * current state. Analyze consumes the ring in whole non-overlapping windows: it finds the
 * strongest low peak in the spectrum, narrows a band-pass around it when an onset is seen, and
 * passes the filtered window to the pitch tracker. The tracker's callback feeds the idle and body
 * states, which decide when events start and stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NAudio.Dsp;
using Pitch;

public class TunerEngine {
  public delegate void DetectionEvent(TunerEngine sender, float pitch);
  public event DetectionEvent onBeginDetection;
  public event DetectionEvent onUpdateDetection;
  public event DetectionEvent onEndDetection;

  /// <summary>
  /// Adds an Observe hook so each state can react to pitch callbacks; idle uses it to move to body,
  /// and body ignores it.
  /// </summary>
  public class State : FiniteStateMachineState {
    public delegate void ObservationDelegate(float pitch);

    public ObservationDelegate Observe;
  }

  /// <summary>
  /// Chains a median of the given size into a 5-point running mean, so single spikes are dropped
  /// before averaging.
  /// </summary>
  private class Smooth {
    private Median median;
    private Mean mean;

    public Smooth(int size) {
      median = new Median(size);
      mean = new Mean(5);
    }

    private Smooth() {}

    public float Value {
      get { return mean.Value; }
    }

    public float Process(float value) {
      return mean.Process(median.Process(value));
    }

    public void Reset(float value = 0.0f) {
      median.Reset(value);
      mean.Reset(value);
    }
  }

  /// <summary>
  /// Keeps the last Count inputs in a ring; each Process copies and sorts them all. Slots not yet
  /// written hold 0 until Reset fills them. With size 3, the inputs 60, 72, 61 sort to 60, 61, 72,
  /// so the spike 72 is discarded and 61 is returned.
  /// </summary>
  public class Median {
    public int Count;
    private int Center;
    private float[] data;
    private float[] work;
    private int head;

    public Median(int size) {
      Count = size;
      // For an even size this takes the upper of the two middle values, for example index 2 of 4.
      Center = size / 2;
      data = new float[Count];
      work = new float[Count];
    }

    private Median() { }

    public float Value {
      get { return work[Center]; }
    }

    public float Process(float value) {
      data[head] = value;
      if (++head >= Count) head = 0;

      Array.Copy(data, work, Count);
      Array.Sort<float>(work);
      return work[Center];
    }

    public void Reset(float value = 0.0f) {
      for (var i = 0; i < Count; i++) {
        data[i] = value;
        work[i] = value;
      }
    }
  }

  public class Mean {
    public int Count;
    private float[] data;
    private int head;
    private float value;

    public Mean(int size) {
      Count = size;
      data = new float[Count];
    }

    private Mean() { }

    public float Value {
      get { return value; }
    }

    public float Process(float value) {
      // Updates the average in constant time by swapping the oldest slot's share for the new one.
      // It stays exact only while value equals the mean of data, which holds after construction
      // (all zero) and after Reset. With Count 5, all zero, an input of 10 gives 2.
      this.value += (value - data[head]) / Count;
      data[head] = value;
      if (++head >= Count) head = 0;

      return this.value;
    }

    public void Reset(float value = 0.0f) {
      for (var i = 0; i < Count; i++) data[i] = value;
      this.value = value;
    }
  }

  /// <summary>
  /// Two envelope trackers with different attacks and the same release. Value is their difference,
  /// so it rises above zero while the level climbs, and it is compared against TransientThreshold.
  /// </summary>
  private class TransientEnvelope {
    public Analysis.EnvelopeTracker env1 = new Analysis.EnvelopeTracker();
    public Analysis.EnvelopeTracker env2 = new Analysis.EnvelopeTracker();

    public TransientEnvelope() {
      env1.Attack = 2000f;
      env2.Attack = 4000f;
      env1.Release = 10f;
      env2.Release = 10f;

      // Both trackers start equal, so Value starts at 0.
      env1.Value = -100f;
      env2.Value = -100f;
    }

    public float Value {
      get { return env1.Value - env2.Value; }
    }

    public float SampleRate {
      get {
        return env1.SampleRate;
      }
      set {
        env1.SampleRate = value;
        env2.SampleRate = value;
      }
    }

    public void Process(float value) {
      env1.Process(value);
      env2.Process(value);
    }
  }

  /// <summary>
  /// Only peaks strictly between MinFrequency and MaxFrequency take part in choosing the filter
  /// band.
  /// </summary>
  private const float MaxFrequency = 400f;
  private const float MinFrequency = 65f;
  private const float TransientThreshold = 2.0f;
  private const float PeakThreshold = -80.0f;  // dB
  private const float DynamicRange = 20.0f;    // dB

  private const float AnalysisSampleRate = 20000f;
  private const int AnalysisFrameRate = 100;
  private const int LogSize = 12;
  /// <summary>
  /// The FFT size is 4096 and each analysis window is 4095 samples.
  /// </summary>
  private const int Size = 1 << LogSize;
  private const int WindowSize = Size - 1;
  private const int BinCount = Size / 2;

  public FiniteStateMachine<State> fsm;
  public State bodyState, idleState;
  public SpectrumDisplay spectrumDisplay;
  public float observedPitch;
  public Pitch.PitchTracker pitchTracker;
  public BiquadFilter hpf, lpf;
  public Median observations;

  private bool detecting, reporting;
  public int lastFrame;
  private int lastDetectionFrame;
  public float pitchValue;
  private float lastDetectionTime;

  private readonly float[] fftBuffer;
  /// <summary>
  /// buffer receives each resampler output block. inputBuffer is a ring written at head and read at
  /// tail; one slot is always left empty so that head == tail means empty.
  /// </summary>
  private float[] buffer, inputBuffer;
  private int head, tail;

  private float previousAnalysis;
  private Analysis.Fft fft;
  private TransientEnvelope transient;
  private WdlResampler resampler;
  private float[] magnitudes, frequencies;
  private List<float> spfs, spms;
  /// <summary>
  /// rpfs and rpms hold the rounded peak frequencies and magnitudes; the first entry sets the
  /// filter cutoffs. Their start values match the fallback used in Analyze.
  /// </summary>
  public List<float> rpfs, rpms;
  private float inputSampleRate;

  public TunerEngine() {
    fsm = new FiniteStateMachine<State>();
    bodyState = new State();
    idleState = new State();
    pitchTracker = new PitchTracker();
    hpf = new BiquadFilter();
    lpf = new BiquadFilter();

    observations = new Median(3);

    fftBuffer = new float[WindowSize];

    buffer = new float[12000 + 288];
    inputBuffer = new float[12000 + 288];

    fft = new Analysis.Fft(Size, Analysis.ComputeWindow(Analysis.WindowType.Blackman, WindowSize));
    transient = new TransientEnvelope();

    // Sized for the bins from 0 up to the bin of MaxFrequency.
    magnitudes = new float[Analysis.FrequencyToBin(MaxFrequency, AnalysisSampleRate, Size) + 1];
    frequencies = new float[Analysis.FrequencyToBin(MaxFrequency, AnalysisSampleRate, Size) + 1];
    spfs = new List<float>();
    spms = new List<float>();
    rpfs = new List<float> { 167.5f };
    rpms = new List<float> { PeakThreshold };
    inputSampleRate = 44100f;
    // The resampler is still null here, so the setter skips SetRates; the rates are set once the
    // resampler is built below.
    SampleRate = 44100f;

    pitchTracker.PitchDetected += OnPitchDetected;
    pitchTracker.DetectLevelThreshold = 0.0001f;
    pitchTracker.SampleRate = AnalysisSampleRate;

    hpf.Type = BiquadFilter.BiquadType.HPF;
    hpf.SampleRate = AnalysisSampleRate;
    lpf.Type = BiquadFilter.BiquadType.LPF;
    lpf.SampleRate = AnalysisSampleRate;

    transient.SampleRate = 4.884005f;
    // These overwrite the -100 start values, so both envelopes begin at the peak floor.
    transient.env1.Value = PeakThreshold;
    transient.env2.Value = PeakThreshold;

    resampler = new WdlResampler();
    resampler.SetMode(true, 0, false, 64, 32);
    resampler.SetFilterParms(0.693f, 0.707f);
    resampler.SetFeedMode(true);
    resampler.SetRates(SampleRate, AnalysisSampleRate);

    for (var i = 0; i < frequencies.Length; i++) {
      frequencies[i] = Analysis.BinToFrequency(i, AnalysisSampleRate, Size);
    }

    bodyState.Enter = () => StartDetection();
    bodyState.Update = () => {
      ReportPitch();
      // Falls back to idle once no detection with a nonzero note has arrived for 1.5 real seconds.
      if (Time.realtimeSinceStartup - lastDetectionTime > 1.5f) fsm.CurrentState = idleState;
    };
    bodyState.Observe = pitch => {};
    idleState.Enter = () => StopDetection();
    idleState.Update = () => {};
    idleState.Observe = pitch => {
      // Entering body needs both a positive pitch and a rising transient.
      if (pitch > 0.0f && transient.Value > TransientThreshold) {
        fsm.CurrentState = bodyState;
      }
    };

    fsm.CurrentState = idleState;
  }

  public float SampleRate {
    get {
      return inputSampleRate;  // Input sample rate
    }
    set {
      inputSampleRate = value;
      if (resampler != null) {
        resampler.SetRates(inputSampleRate, AnalysisSampleRate);
      }
    }
  }

  /// <summary>
  /// Counts the unread samples, wrapping around the ring. With length 12288, head 100 and tail
  /// 12000, the count is 100 - 12000 + 12288 = 388.
  /// </summary>
  private int AvailableFrames { get { return head >= tail ? head - tail : head - tail + inputBuffer.Length; } }

    /// <summary>
    /// Takes a target but stores nothing, so calling it has no effect.
    /// </summary>
    public void SetTarget(int target) { }

  public void Reset() {
    lastFrame = 0;
    pitchTracker.Reset();
    // Runs StopDetection before clearing state, so listeners still get the end event if a
    // detection was being reported.
    if (detecting) StopDetection();

    hpf.Reset();
    lpf.Reset();

    observations.Reset(0.0f);
    pitchValue = 0.0f;
    observedPitch = 0.0f;

    head = 0;
    tail = 0;
    for (int i = 0; i < buffer.Length; i++) {
      buffer[i] = 0.0f;
    }
    for (int i = 0; i < inputBuffer.Length; i++) {
      inputBuffer[i] = 0.0f;
    }
    resampler.Reset(0.0);

    fsm.CurrentState = idleState;
  }

  /// <summary>
  /// Reads only the first channel of the interleaved data and doubles each sample.
  /// </summary>
  public void Process(float[] data, int channels, int frames) {
    int numResampleSamplesInternal;
    float[] resampleInputInternal;
    // ResamplePrepare returns how many input frames it wants and writes them after
    // numResampleSamplesInternal samples it already holds. A mismatch is only logged, and only
    // input frames are copied.
    var input = resampler.ResamplePrepare(frames, 1, out resampleInputInternal, out numResampleSamplesInternal);
    if (input != frames) Debug.Log("Input available " + frames + " requested " + input + "\n");
    // resample
    for (int i = 0; i < input; i++) {
      resampleInputInternal[i + numResampleSamplesInternal] = 2 * data[channels * i];
    }
    var output = resampler.ResampleOut(buffer, 0, input, buffer.Length, 1);
    // copy resampled
    for (int i = 0; i < output; i++) {
      var next = head + 1 == inputBuffer.Length ? 0 : head + 1;
      if (next == tail) break; // ring full: drop the rest of this block
      inputBuffer[head] = buffer[i];
      head = next;
    }
  }

  public void Update () {
    // Throttles analysis to one pass per 1/AnalysisFrameRate seconds, while the state update still
    // runs every call.
    if (Time.realtimeSinceStartup - previousAnalysis > (1f / AnalysisFrameRate)) {
      Analyze();
      previousAnalysis = Time.realtimeSinceStartup;
    }

    fsm.CurrentState.Update();
  }

  private void Analyze () {
    // Drains every complete window, so a late Update catches up on the backlog.
    while (AvailableFrames >= WindowSize) {
      // Copy the samples into our buffer for analysis
      var read = tail;
      for (var i = 0; i < WindowSize; i++) {
        fftBuffer[i] = inputBuffer[read];
        if (++read == inputBuffer.Length) read = 0;
      }

      // Compute the power spectrum of our input signal
      fft.Compute(fftBuffer, magnitudes);

      // Identify peaks in the computed spectrum
      var peaks = Analysis.Peaks(magnitudes, PeakThreshold);
      var pfs = new float[peaks.Count];
      var pms = new float[peaks.Count];
	    for (int i = 0; i < peaks.Count; i++) {
	      pfs[i] = Analysis.BinToFrequency(peaks[i].location, AnalysisSampleRate, Size);
	      pms[i] = peaks[i].magnitude;
	    }

	    var noise = PeakThreshold;
	    // noise becomes the loudest peak in the band, starting from PeakThreshold so that weaker
	    // peaks never count. The scan stops at the first peak above MaxFrequency.
	    for (var i = 0; i < pfs.Length && pfs[i] <= MaxFrequency; i++) {
	      if (pfs[i] > MinFrequency && pms[i] > noise) noise = pms[i];
	    }

      spfs.Clear();
      spms.Clear();
      for (var i = 0; i < pfs.Length; i++) {
        // Keeps peaks within DynamicRange of that level: if the loudest is -40 dB, only peaks
        // above -60 dB inside the band survive.
        if (pms[i] > noise - DynamicRange && MinFrequency < pfs[i] && pfs[i] < MaxFrequency) {
          spfs.Add(pfs[i]);
          spms.Add(pms[i]);
        }
      }

      // 40 / 7.8 is about 5.13, so only 1 to 5 surviving peaks are rounded; none or more than five
      // falls back to the default.
      if (spfs.Count > 0 && spfs.Count <= 40f / 7.8f) {
        // rounded magnitudes and rounded frequencies
        var res = Analysis.RoundFrequencies(spfs, spms,
          Analysis.FrequencyResolution(Analysis.BinWidth(Analysis.WindowType.Blackman), AnalysisSampleRate, WindowSize));
        rpfs = res.Item1;
        rpms = res.Item2;
      } else {
        rpfs = new List<float> { 167.5f }; // middle frequency 167.5 = (65 + 270) / 2
        rpms = new List<float> { PeakThreshold };
      }

      // The fallback magnitude equals PeakThreshold, so frames that used the fallback leave the
      // transient envelope unchanged.
      if (rpms.First() > PeakThreshold) {
        transient.Process(noise);
      }

      if (transient.Value > TransientThreshold) {
        // Cutoffs move only on an onset: a first peak at 110 Hz gives a 110–220 Hz band. Otherwise
        // the previous cutoffs stay in force.
        hpf.Cutoff = rpfs.First();
        lpf.Cutoff = 2.0f * rpfs.First();
    	}
      // Filtering happens in place and after the FFT, so the spectrum above was taken from the
      // unfiltered window.
      hpf.Process(fftBuffer, fftBuffer);
      lpf.Process(fftBuffer, fftBuffer);
      pitchTracker.Process(fftBuffer, fftBuffer.Length);

      // observedPitch may come from this window's callback or from an earlier one; ProcessPitch
      // ignores zero.
      ProcessPitch(observedPitch);

      lastFrame += fftBuffer.Length;
      // Windows do not overlap: tail jumps a whole window and wraps.
      tail += WindowSize;
      if (tail >= inputBuffer.Length) tail -= inputBuffer.Length;
    }
  }

    private void OnPitchDetected(PitchTracker sender, PitchTracker.PitchRecord pitchRecord) {
        // Only nonzero notes refresh the timeout checked in the body state.
        if (pitchRecord.MidiNote != 0) {
            lastDetectionFrame = pitchRecord.FrameIndex;
            lastDetectionTime = Time.realtimeSinceStartup;
        }
        // Put the pitch pair back into MidiCents form for the filter process.
        var p = pitchRecord.MidiNote + 0.01f * pitchRecord.MidiCents;
        observedPitch = p;
        fsm.CurrentState.Observe(p);
    }

  private void ReportPitch() {
    if (detecting) {
      UpdateDetection();
    }
  }

  private float ProcessPitch (float pitch) {
    // A zero pitch leaves the previous smoothed value in place.
    if (pitch != 0.0f) {
      pitchValue = observations.Process(Sanitize(pitch));
    }

    return pitchValue;
  }

  private void StartDetection() {
    detecting = true;
  }

  private void UpdateDetection () {
    // The begin event fires once per detection run, just before its first update.
    if (!reporting) {
      if (onBeginDetection != null) onBeginDetection(this, pitchValue);
      reporting = true;
    }

    if (onUpdateDetection != null) onUpdateDetection(this, pitchValue);
  }

  private void StopDetection() {
    // The end event is sent only if begin was sent.
    if (reporting) {
      if (onEndDetection != null) onEndDetection(this, pitchValue);
    }
    detecting = false;
    reporting = false;
  }

  private float Sanitize(float pitch) {
    var p = pitch;
    var pcutoff = Analysis.FrequencyToPitch(hpf.Cutoff);
    // Folds the pitch by octaves until it lies within 6 of the pitch of the high-pass cutoff. With
    // a cutoff pitch of 40, an input of 64 becomes 52 and then 40.
    while (Mathf.Abs(p - pcutoff) > 6.0f) {
      if (p > pcutoff) p -= 12.0f;
      else p += 12.0f;
    }
    return p;
  }
}
