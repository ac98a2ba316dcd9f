/*
 * Follows the amplitude of a mono sample stream with a one-pole attack/release smoother. It
 * reports the highest smoothed value of each block of Interval samples through onEnvelopeUpdate.
 * Attack, Release and SampleRate rebuild the coefficients. Resolution converts milliseconds to
 * Interval using the current sample rate, so SampleRate should be set before Resolution.
 */
using System;
using UnityEngine;
using JetBrains.Annotations;

/// <summary>
/// A class to calculate peak envelop of a waveform in each interval.
/// </summary>
public class EnvelopeTracker
{
	/// <summary>
	/// A delegate for callback.
	/// </summary>
	/// <param name="sender"> A sender class instance. </param>
	/// <param name="value"> Peak value of the current interval. </param>
	/// <param name="position"> A position of the sample in the buffer. </param>
	public delegate void EnvelopeUpdateHandler(EnvelopeTracker sender, float value, int position);

	/// <summary>
	/// Called when envelope is updated.
	/// </summary>
	public event EnvelopeUpdateHandler onEnvelopeUpdate;

	/// <summary>
	/// State variable of the AR filter.
	/// </summary>
	private double m;

	/// <summary>
	/// Attack rate of the AR filter.
	/// </summary>
	private double a;

	/// <summary>
	/// Release rate of the AR filter.
	/// </summary>
	private double r;

	/// <summary>
	/// Step interval in samples. It can be set by <c>Resolution</c> property.
	/// </summary>
	private int interval = 100;

	/// <summary>
	/// Current position in sample.
	/// </summary>
	private int position;

	/// <summary>
	/// The last position when the envelope was updated.
	/// </summary>
	private int lastEventPosition;

	/// <summary>
	/// The peak envelop of the current interval.
	/// </summary>
	private double peak;

	/// <summary>
	/// The current envelop value.
	/// </summary>
	private float value;

	/// <summary>
	/// Temporal resolution in millisecond.
	/// </summary>
	private float resolution = 10.0f;

	/// <summary>
	/// Sampling ratein Hertz.
	/// </summary>
	private float sampleRate = 44100.0f;

	/// <summary>
	/// Attack time in millisecond.
	/// </summary>
	private double attack = 5.0;

	/// <summary>
	/// Release time in millisecond.
	/// </summary>
	private double release = 50.0;

	/// <summary>
	/// An initializer.
	/// </summary>
	public EnvelopeTracker()
	{
		// The coefficients a and r start from the default time constants and sample rate.
		UpdateCoeffs();
		Reset();
	}

	/// <summary>
	/// The current envelope value.
	/// </summary>
	public float Value
	{
		get => value;
		set
		{
			this.value = value;
			// Setting Value also moves the smoother state, so smoothing continues from that level.
			m = value;
		}
	}

	/// <summary>
	/// Reset the position and the peak with the value.
	/// </summary>
	/// <param name="value"> Initial value of the current position and peak. </param>
	public void Reset(float value = 0.0f)
	{
		lastEventPosition = 0;
		position = 0;
		peak = value;
		Value = value;
	}

	/// <summary>
	/// Step interval in samples after which the peak envelope is reported.
	/// </summary>
	public int Interval
	{
		get => interval;
		set
		{
			// Reassigning Attack and Release only recomputes the coefficients, which don't depend
			// on the interval.
			interval = value;
			Attack = (float) attack;
			Release = (float) release;
		}
	}

	/// <summary>
	/// Temporal resolution in ms.
	/// </summary>
	public float Resolution
	{
		get => resolution;
		set
		{
			resolution = value;
			// For example, 10 ms at 44100 Hz gives 441 samples. The field starts at 100 until this
			// is set.
			interval = Mathf.RoundToInt(0.001f * resolution * sampleRate);
			Attack = (float) attack;
			Release = (float) release;
		}
	}

	/// <summary>
	/// Attack time in ms.
	/// </summary>
	public float Attack
	{
		get => (float) attack;
		set
		{
			attack = value;
			UpdateCoeffs();
		}
	}

	/// <summary>
	/// Release time in ms.
	/// </summary>
	public float Release
	{
		get => (float) release;
		set
		{
			release = value;
			UpdateCoeffs();
		}
	}

	/// <summary>
	/// Sampling rates in Hz.
	/// </summary>
	public float SampleRate
	{
		get => sampleRate;
		set
		{
			sampleRate = value;
			UpdateCoeffs();
		}
	}

	/// <summary>
	/// Update the peak value.
	/// </summary>
	/// <param name="chunk"> An array of audio samples. </param>
	/// <param name="frames"> The number of samples in the <c>chunk</c>. </param>
	public void Process(float[] chunk, int frames)
	{
		// Only the first frames entries are read, so the chunk is treated as one channel.
		for (var i = 0; i < frames; ++i)
		{
			var absInput = Math.Abs(chunk[i]);
			// envelope calculation (linear)
			if (m < absInput)
			{
				// The state moves toward the rectified input at the attack rate while rising and
				// at the release rate while falling.
				m += a * (absInput - m);
			}
			else
			{
				m += r * (absInput - m);
			}

			if (m > peak)
			{
				peak = m;
			}

			position += 1;

			// position counts samples since Reset. The event reports the position at the end of
			// each block.
			var isPeakEventTimeReached = position - lastEventPosition >= interval;

			if (isPeakEventTimeReached)
			{
				onEnvelopeUpdate?.Invoke(this, (float)peak, position);
				lastEventPosition = position;
				value = (float) peak;
				// The peak restarts at zero, so each report covers only its own block. The
				// smoother state m keeps running.
				peak = 0.0;
			}
		}
	}

	/// <summary>
	/// Update coefficients according to the time constant.
	/// </summary>
	private void UpdateCoeffs()
	{
		// At 44100 Hz and 5 ms, the exponent is −2200 / 220500 ≈ −0.00998, so a ≈ 0.00993. Over
		// those 220.5 samples the state closes about 89% of the gap.
		a = 1.0 - Math.Exp(-2200.0 / (attack * sampleRate));
		r = 1.0 - Math.Exp(-2200.0 / (release * sampleRate));
	}
}
