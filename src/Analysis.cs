using System;
using System.Collections.Generic;

/// <summary>
/// Spectral analysis helpers: a windowed real FFT giving magnitudes in dB, peak picking, frequency
/// and pitch conversions, harmonic series and the two-way mismatch error used to score pitches.
/// </summary>
public static class Analysis {

	public enum WindowType { Blackman }

	public struct Peak {
		/// <summary>Interpolated bin index.</summary>
		public float location;
		/// <summary>Interpolated magnitude in dB.</summary>
		public float magnitude;
	}

	public struct Point {
		public float frequency;
		public float magnitude;
	}

	public struct Bin {
		public int index;
		public float magnitude;

		public Point ToPoint(float sampleRate, int size) {
			return new Point { frequency = BinToFrequency(index, sampleRate, size), magnitude = magnitude };
		}
	}

	/// <summary>
	/// Real FFT of a fixed power-of-two size; input shorter than the size is windowed and zero-padded.
	/// </summary>
	public class Fft {
		private readonly int size;
		private readonly float[] window;
		private readonly float scale;
		private readonly double[] re, im;

		public Fft(int size, float[] window) {
			this.size = size;
			this.window = window;
			float sum = 0f;
			foreach (var w in window) sum += w;
			scale = 2f / sum;
			re = new double[size];
			im = new double[size];
		}

		/// <summary>
		/// Fills magnitudes (dB, a full-scale sine reading 0 dB) and, when given, phases for the
		/// first bins up to their length or half the size.
		/// </summary>
		public void Compute(float[] input, float[] magnitudes, float[] phases = null) {
			int n = Math.Min(Math.Min(input.Length, window.Length), size);
			for (int i = 0; i < size; i++) {
				re[i] = i < n ? input[i] * window[i] : 0.0;
				im[i] = 0.0;
			}
			Transform();
			int bins = Math.Min(magnitudes.Length, size / 2);
			for (int k = 0; k < bins; k++) {
				magnitudes[k] = LinearToDecibel(scale * (float)Math.Sqrt(re[k] * re[k] + im[k] * im[k]));
				if (phases != null && k < phases.Length) phases[k] = (float)Math.Atan2(im[k], re[k]);
			}
		}

		private void Transform() {
			for (int i = 1, j = 0; i < size; i++) {
				int bit = size >> 1;
				for (; (j & bit) != 0; bit >>= 1) j ^= bit;
				j ^= bit;
				if (i < j) {
					double t = re[i]; re[i] = re[j]; re[j] = t;
				}
			}
			for (int len = 2; len <= size; len <<= 1) {
				double angle = -2 * Math.PI / len;
				for (int i = 0; i < size; i += len) {
					for (int k = 0; k < len / 2; k++) {
						double wr = Math.Cos(angle * k), wi = Math.Sin(angle * k);
						int a = i + k, b = a + len / 2;
						double xr = re[b] * wr - im[b] * wi, xi = re[b] * wi + im[b] * wr;
						re[b] = re[a] - xr; im[b] = im[a] - xi;
						re[a] += xr; im[a] += xi;
					}
				}
			}
		}
	}

	/// <summary>
	/// One-pole follower with separate attack and release times in ms.
	/// </summary>
	public class EnvelopeTracker {
		private double m, a, r;
		private double attack = 5, release = 50;
		private float sampleRate = 44100f;

		public EnvelopeTracker() { UpdateCoeffs(); }

		public float Value { get { return (float)m; } set { m = value; } }
		public float Attack { get { return (float)attack; } set { attack = value; UpdateCoeffs(); } }
		public float Release { get { return (float)release; } set { release = value; UpdateCoeffs(); } }
		public float SampleRate { get { return sampleRate; } set { sampleRate = value; UpdateCoeffs(); } }

		public void Process(float input) {
			m += (m < input ? a : r) * (input - m);
		}

		private void UpdateCoeffs() {
			a = 1 - Math.Exp(-2200.0 / (attack * sampleRate));
			r = 1 - Math.Exp(-2200.0 / (release * sampleRate));
		}
	}

	public static float[] ComputeWindow(WindowType type, int size) {
		var window = new float[size];
		for (int i = 0; i < size; i++) {
			double x = 2 * Math.PI * i / (size - 1);
			window[i] = (float)(0.42 - 0.5 * Math.Cos(x) + 0.08 * Math.Cos(2 * x));
		}
		return window;
	}

	/// <summary>
	/// Bins two sinusoids must lie apart to show as separate peaks through the window.
	/// </summary>
	public static float BinWidth(WindowType type) {
		return 3f;
	}

	/// <summary>
	/// Smallest frequency distance (Hz) that a window of windowSize samples resolves.
	/// </summary>
	public static float FrequencyResolution(float binWidth, float sampleRate, int windowSize) {
		return binWidth * sampleRate / windowSize;
	}

	public static int FrequencyToBin(float frequency, float sampleRate, int size) {
		return (int)Math.Round(frequency * size / sampleRate);
	}

	public static float BinToFrequency(float bin, float sampleRate, int size) {
		return bin * sampleRate / size;
	}

	/// <summary>
	/// Local maxima above threshold (dB) in order of frequency, refined by a parabola through
	/// each maximum and its neighbours.
	/// </summary>
	public static List<Peak> Peaks(float[] magnitudes, float threshold) {
		var peaks = new List<Peak>();
		for (int i = 1; i < magnitudes.Length - 1; i++) {
			float a = magnitudes[i - 1], b = magnitudes[i], c = magnitudes[i + 1];
			if (b > threshold && b > a && b >= c) {
				float d = a - 2 * b + c;
				float p = d != 0 ? 0.5f * (a - c) / d : 0f;
				peaks.Add(new Peak { location = i + p, magnitude = b - 0.25f * (a - c) * p });
			}
		}
		return peaks;
	}

	/// <summary>
	/// Rounds sorted frequencies to multiples of resolution, keeping each multiple once.
	/// </summary>
	public static List<float> RoundFrequencies(List<float> frequencies, float resolution) {
		var rounded = new List<float>();
		foreach (var f in frequencies) {
			float r = (float)Math.Round(f / resolution) * resolution;
			if (rounded.Count == 0 || rounded[rounded.Count - 1] != r) rounded.Add(r);
		}
		return rounded;
	}

	/// <summary>
	/// As above for peaks; where peaks round to one frequency the strongest magnitude is kept.
	/// </summary>
	public static Tuple<List<float>, List<float>> RoundFrequencies(List<float> frequencies, List<float> magnitudes, float resolution) {
		var roundedFrequencies = new List<float>();
		var roundedMagnitudes = new List<float>();
		for (int i = 0; i < frequencies.Count; i++) {
			float r = (float)Math.Round(frequencies[i] / resolution) * resolution;
			int last = roundedFrequencies.Count - 1;
			if (last >= 0 && roundedFrequencies[last] == r) {
				roundedMagnitudes[last] = Math.Max(roundedMagnitudes[last], magnitudes[i]);
			} else {
				roundedFrequencies.Add(r);
				roundedMagnitudes.Add(magnitudes[i]);
			}
		}
		return Tuple.Create(roundedFrequencies, roundedMagnitudes);
	}

	public static float DecibelToLinear(float decibel) {
		return (float)Math.Pow(10, decibel / 20.0);
	}

	public static float LinearToDecibel(float linear) {
		return 20f * (float)Math.Log10(Math.Max(linear, 1e-10f));
	}

	public static float PitchToFrequency(float pitch) {
		return 440f * (float)Math.Pow(2, (pitch - 69) / 12.0);
	}

	public static float FrequencyToPitch(float frequency) {
		return 69f + 12f * (float)Math.Log(frequency / 440.0, 2);
	}

	/// <summary>
	/// The multiples of fundamental that lie within fmin and fmax.
	/// </summary>
	public static List<float> Harmonics(float fundamental, float fmin, float fmax) {
		var harmonics = new List<float>();
		for (float f = fundamental; f <= fmax; f += fundamental) {
			if (f >= fmin) harmonics.Add(f);
		}
		return harmonics;
	}

	/// <summary>
	/// Two-way mismatch error of a measured frequency against its nearest predicted one, weighted
	/// by the relative amplitude (0 to 1) of the peak; a close match of a strong peak is negative.
	/// </summary>
	public static float TwmError(float frequency, float predicted, float relativeAmplitude) {
		const float p = 0.5f, q = 1.4f, r = 0.5f;
		float e = Math.Abs(frequency - predicted) * (float)Math.Pow(frequency, -p);
		return e + relativeAmplitude * (q * e - r);
	}
}
