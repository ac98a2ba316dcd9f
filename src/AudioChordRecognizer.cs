using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using NAudio.Dsp;
using Utility.Collections;

/// Recognizes chords from input audio: i.e. estimates chords from pitch contents
/// Creates a "template" signal for every chord and compare it with input signals using error function.
/// Relies heavily on Analysis.cs functionality.
public class AudioChordRecognizer : MonoBehaviour {

	[Serializable]
	public class UnityEventWithChordsAndScores : UnityEvent<List<string>, List<float>> { }

	public SpectrumDisplay spectrumDisplay;
	public Text debugDisplay;

	public UnityEventWithChordsAndScores onChordScores;

	private const float AnalysisSampleRate = 22050f;
	private const int LogSize = 13;
	private const int Size = 8192;
	private const int WindowSize = 8191;
	private const int BinCount = 4096;
	private const float DisplayRange = 100f;

	private static readonly int AnalysisFrameRate = (int)iOSAudio.GetProperty("analysisFrameRate");
	private static readonly float MinFrequency = iOSAudio.GetProperty("minRecognitionFrequency");
	private static readonly float MaxFrequency = iOSAudio.GetProperty("maxRecognitionFrequency");
	private static readonly float MidFrequency = (MinFrequency + MaxFrequency) / 2;

	private static readonly float RecognitionAcceptLimit = iOSAudio.GetProperty("rejectScoreThreshold");
	private static readonly float PeakThreshold = iOSAudio.GetProperty("peakThreshold");
	private static readonly float DynamicRange = iOSAudio.GetProperty("dynamicRange");

	private static readonly float MaxDisplayFrequency = 1000f;

	/// By default there are four built-in chords: C, D, E and G.
	/// Chord names are built-in or could be any registered names.
	/// Preserve the order of chords which is used for matching.
	private static readonly Dictionary<string, List<float>> chordToPitches = new Dictionary<string, List<float>>();
	private static readonly List<string> chords = new List<string>();
	private static readonly Dictionary<string, List<float>> chordToHarmonics = new Dictionary<string, List<float>>();

	private Coroutine analyzeCoroutine;

	// Analysis frame import buffer area; size = N sample frames
	private readonly float[] fftBuffer = new float[WindowSize];

	// Input buffer is used to accumulate callback audio frames.
	private float[] inputBuffer = new float[3 * Size];

	private float[] magnitudes = new float[Analysis.FrequencyToBin(MaxDisplayFrequency, AnalysisSampleRate, Size)];
	private List<float> spfs = new List<float>();
	private List<float> spms = new List<float>();

	private float inputSampleRate = 44100f;
    private float previousAnalysis;
    private int head;
	private Analysis.Fft fft = new Analysis.Fft(Size, Analysis.ComputeWindow(Analysis.WindowType.Blackman, WindowSize));
	private WdlResampler resampler;

	private bool[] rangeToIsEnabled = new bool[ChordService.NoteRangeCount];

	public int SampleRate {
		get {
			return (int)inputSampleRate;
		} set {
			Debug.Log("Analysis input sample rate " + value + "Hz\n");
			inputSampleRate = value;
			if (resampler != null) {
				resampler.SetRates(inputSampleRate, AnalysisSampleRate);
			}
		}
	}

	public bool IsNoteRangeEnabled(int rangeIndex) {
		return rangeToIsEnabled[rangeIndex];
	}

	public void SetNoteRangeEnabled(int rangeIndex, bool isEnabled) {
		rangeToIsEnabled[rangeIndex] = isEnabled;
		UpdateChordToPitches();
	}

	// Create sine signals for all musical chords.  
	#region Setup

	void Start() {
		var key = "enabled_note_ranges";
		var enables = PlayerProfile.GetBoolList(key, new List<bool>() { false, true });
		for (int i = 0; i < ChordService.NoteRangeCount; i++) {
			rangeToIsEnabled[i] = enables[i];
		}
		ChordService.onChordDefinitionChanged += UpdateChordToPitches;
		UpdateChordToPitches();

		SampleRate = SampleRate;
		resampler = new WdlResampler();
		resampler.SetMode(true, 0, false, 64, 32);
		// Allow aliasing in order to speed things up.
		resampler.SetFilterParms(0.693f, 0.707f);
		resampler.SetFeedMode(false);
		resampler.SetRates(SampleRate, AnalysisSampleRate);
	}

	// Update dictionaries between chord names and related note pitches.
	public void UpdateChordToPitches() {
		var allPitches = new HashSet<float>();
		chords.Clear();
		chordToPitches.Clear();
		foreach (var chord in new[] { "A", "B", "C", "D", "E", "F", "G", "Am", "Bm", "Dm", "Em" }) {
			var pitches = new List<float>();
			for (int i = 0; i < ChordService.StringCount; i++) {
				var fretIndex = ChordService.FretIndex(chord, i, ChordLevel.Advanced);
				if (fretIndex == -1)
					continue;
				var pitch = ChordService.PitchForFretOnString(i, fretIndex);
				pitches.Add(pitch);
				allPitches.Add(pitch);
			}

			pitches.Reverse();
			chords.Add(chord);
			chordToPitches[chord] = pitches;

			if (pitches.Count == 4) {
				var _A_Chord = chord + "_A";
				chords.Add(_A_Chord);
				chordToPitches[_A_Chord] = new List<float>();
				chordToPitches[_A_Chord].Add(ChordService.PitchForFretOnString(4, 0));
				chordToPitches[_A_Chord].AddRange(pitches);
			}

			if (pitches.Count == 4) {
				var _AE_Chord = chord + "_AE";
				chords.Add(_AE_Chord);
				chordToPitches[_AE_Chord] = new List<float>();
				chordToPitches[_AE_Chord].Add(ChordService.PitchForFretOnString(4, 0));
				chordToPitches[_AE_Chord].Add(ChordService.PitchForFretOnString(5, 0));
				chordToPitches[_AE_Chord].AddRange(pitches);
			}

			if (pitches.Count == 5) {
				var _E_Chord = chord + "_E";
				chords.Add(_E_Chord);
				chordToPitches[_E_Chord] = new List<float>();
				chordToPitches[_E_Chord].Add(ChordService.PitchForFretOnString(5, 0));
				chordToPitches[_E_Chord].AddRange(pitches);
			}
		}

		// Add "open" chord.
		chords.Add("O");
		chordToPitches["O"] = new List<float>();
		for (int i = 0; i < ChordService.StringCount; i++) {
			chordToPitches["O"].Add(ChordService.PitchForFretOnString(i, 0));
		}

		// Add "all" chord.
		chordToPitches["X"] = new List<float>(allPitches);
		chordToPitches["X"].Sort();
		chords.Add("X");

		// Calculate harmonics from expected chord notes.
		chordToHarmonics.Clear();
		foreach (var chord in chordToPitches.Keys.ToArray()) {
			var hfs = Analysis.RoundFrequencies(Harmonics(chord, MinFrequency, MaxFrequency), Analysis.FrequencyResolution(Analysis.BinWidth(Analysis.WindowType.Blackman), AnalysisSampleRate, WindowSize));
			chordToHarmonics[chord] = hfs;
		}
	}
	#endregion

	#region Recording

	/// Start audio capture.
	public void BeginInput() {
		Reset();
		if (analyzeCoroutine != null) {
			StopCoroutine(analyzeCoroutine);
		}
		analyzeCoroutine = StartCoroutine(AnalyzeCoroutine());
	}

	/// Stop audio capture.
	public void EndInput() {
		if (analyzeCoroutine != null) {
			StopCoroutine(analyzeCoroutine);
			analyzeCoroutine = null;
		}
	}

	/// Reset analysis state.
	public void Reset() {
		previousAnalysis = 0;
		head = 0;
		for (int i = 0; i < inputBuffer.Length; i++) {
			inputBuffer[i] = 0;
		}
		resampler.Reset(0);
	}

	/// Invoked on audio callback. Acccumulates the given audio frams into the internal circular buffer.
	public void Process(float[] data, int channels, int frames) {
		if (channels == 1) {
			for (int i = 0; i < frames; i++) {
				inputBuffer[head] = data[i];
				if (++head == inputBuffer.Length) {
					head = 0;
				}
			}
		}
		else if (channels == 2) {
			for (int i = 0; i < frames; i++) {
				inputBuffer[head] = data[2 * i];
				if (++head == inputBuffer.Length) {
					head = 0;
				}
			}

		}
		else {
			Utility.Log.Error("Unsupported audio channel layout.");
		}
	}
	private void OnDisable() {
		if (!gameObject.activeInHierarchy) {
			analyzeCoroutine = null;
		}
	}
	private void OnDestroy() {
		ChordService.onChordDefinitionChanged -= UpdateChordToPitches;
	}

	#endregion

	#region Analysis

	private List<float> ChordToPitches(string chord) {
		return chordToPitches[chord];
	}

	IEnumerator AnalyzeCoroutine() {

		while (true) {
			yield return null;

			while (Time.realtimeSinceStartup - previousAnalysis < 1f / AnalysisFrameRate) {
				yield return null;
			}
			previousAnalysis = Time.realtimeSinceStartup;

            // Resample audio signal if required.
            int outputFrames = WindowSize;
			float[] input;
			int inputOffset;
			int inputFrames = resampler.ResamplePrepare(outputFrames, 1, out input, out inputOffset);
			int tail = head - inputFrames;
			if (tail < 0) {
				tail += inputBuffer.Length;
			}

			for (int i = 0; i < inputFrames; i++) {
				var sample = inputBuffer[tail];
				input[i + inputOffset] = sample;
				if (++tail == inputBuffer.Length) {
					tail = 0;
				}
			}
			
			int outAvailable = resampler.ResampleOut(fftBuffer, 0, inputFrames, outputFrames, 1);
			if (outAvailable != outputFrames) {
				Debug.LogError("The number of produced output frames " + outAvailable + " doesn't match consumed " + outputFrames + "\n");
			}

			// Compute peaks from past frame
			fft.Compute(fftBuffer, magnitudes, null);
			List<Analysis.Peak> peaks = Analysis.Peaks(magnitudes, PeakThreshold);

			float[] pfs = new float[peaks.Count];
			float[] pms = new float[peaks.Count];
			for (int i = 0; i < peaks.Count; i++) {
				pfs[i] = Analysis.BinToFrequency(peaks[i].location, AnalysisSampleRate, Size);
				pms[i] = peaks[i].magnitude;
			}

			// Get high and low pitches with highest magnitudes.
			var flo = -1f;
			var fhi = -1f;
			var mlo = float.MinValue;
			var mhi = float.MinValue;
			for (int i = 0; i < pfs.Length && pfs[i] <= MidFrequency; i++) {
				// Track the strongest pitch up to the mid frequency
				if (pfs[i] > MinFrequency && pms[i] > mlo) {
					flo = pfs[i];
					mlo = pms[i];
				}
			}
			for (int i = 0; i < pfs.Length && pfs[i] <= MaxFrequency; i++) {
				// Track the strongest pitch from the mid frequency up to the max frequency
				if (pfs[i] > MidFrequency && pms[i] > mhi) {
					fhi = pfs[i];
					mhi = pms[i];
				}
			}

			float tr = 0f;
			float tl = -80f;

			if (flo != -1f && fhi != -1f) {
				// There are high and low pitches
				tl = Mathf.Max(mlo, mhi) - DynamicRange;
			}
			else {
				continue;
			}

			spfs.Clear();
			spms.Clear();
			for (int i = 0; i < pfs.Length; i++) {
				if (pms[i] > (tl + (tr * pfs[i]))
				    && MinFrequency < pfs[i] && pfs[i] < MaxFrequency) {
					spfs.Add(pfs[i]);
					spms.Add(pms[i]);
				}
			}
			if (spfs.Count == 0)
				continue;

			// Round peak frequencies to bin centers.
			var rounded = Analysis.RoundFrequencies(spfs, spms, Analysis.FrequencyResolution(Analysis.BinWidth(Analysis.WindowType.Blackman), AnalysisSampleRate, WindowSize));
			var rpfs = rounded.Item1;
			var rpms = rounded.Item2;

			#region Super Scale


			// Calculate chord scores for all chords.
			var scores = new List<float>();
			foreach (var chord in chords) {
				scores.Add(Score(chordToHarmonics[chord], rpfs, rpms));
			}

			// Order by best score
			var order = Enumerable.Range(0, scores.Count).OrderByDescending(i => scores[i]).ToList();

			if (scores[order.First()] > RecognitionAcceptLimit) {
				onChordScores.Invoke(order.Select(i => chords[i]).ToList(), order.Select(i => scores[i]).ToList());
			}

			#endregion
		}
	}

	private float Score(List<float> hfs, List<float> pfs, List<float> pms) {
		// Normalize the decibel (logarithmic) scale into linear amplitudes (between zero and 1).
		float a = Analysis.DecibelToLinear(pms.Max());

		// Calculate errors in both direction for each root-position pitch candidate.
		float ff = 0f;
		for (int i = 0; i < pfs.Count; i++) {
			ff -= Analysis.TwmError(pfs[i], hfs[IndexOf(pfs[i], hfs)], Analysis.DecibelToLinear(pms[i]) / a);
		}

		float tf = 0f;
		for (int i = 0; i < hfs.Count; i++) {
			int ix = IndexOf(hfs[i], pfs);
			tf -= Analysis.TwmError(hfs[i], pfs[ix], Analysis.DecibelToLinear(pms[ix]) / a);
		}
		return ff / pfs.Count + tf / hfs.Count;
	}

	public static List<float> Harmonics(string chord, float fmin, float fmax) {
		var hs = new List<float>();
		foreach (var pitch in chordToPitches[chord]) {
			float n = Analysis.PitchToFrequency(pitch);
			hs.AddRange(Analysis.Harmonics(n, fmin, fmax));
		}
		hs.Sort();
		return hs;
	}

	/// Locate the peak closest to a target value.
	/// Given the list of numbers, returns the index item of the item closest to a target value item = pfs[i] where pfs[i] >= pfs[j] for all j != i.
	/// Preconditions: values all numbers; values sorted 
	public static int IndexOf(float item, List<float> items) {

		int lo = 0;
		int hi = items.Count - 1;
		int m = 0;

		while (lo <= hi) {
			m = (lo + hi) / 2;
			if (items[m] < item) {
				lo = m + 1;
			}
			else if (items[m] > item) {
				hi = m - 1;
			}
			else {
				break;
			}
		}

		// items[m] is our best candidate. Return it if no other value is closer.
		if (items[m] < item) {
			if (m < items.Count - 1 && (items[m + 1] - item) < (item - items[m])) {
				return m + 1;
			}
		}
		else if (m > 0 && (item - items[m - 1]) < (items[m] - item)) {
			return m - 1;
		}
		return m;
	}

	#endregion

	#region User Interface

	void DisplaySpectrum(float[] frequencies, float[] magnitudes, float maxFrequency) {
		if (spectrumDisplay != null)
			spectrumDisplay.DisplaySpectrum(frequencies, magnitudes, maxFrequency);
	}

	void DisplayPeaks(IList<float> frequencies, IList<float> magnitudes, float maxFrequency) {
		if (spectrumDisplay != null)
			spectrumDisplay.DisplayPeaks(frequencies, magnitudes, maxFrequency);
	}
	#endregion
}
