/*
 * Audio building blocks for float samples: filters chained in series or averaged in parallel, a
 * stereo limiter driven by an envelope detector and a lookahead delay, a sample-playback
 * synthesizer that mixes pooled voices into an interleaved buffer, and a Unity component that
 * reports a smoothed band level of incoming audio through events. Filters, the limiter and the
 * detectors recompute their coefficients inside their property setters, so a new time or rate
 * takes effect on the next processed sample. Every processor keeps state between calls, and that
 * state carries over from one chunk to the next.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Utility;

public abstract class Filter
{
    protected float cutoff = 100;
    protected float sampleRate = 44100;

    protected Filter() { }

    public virtual void Reset() { }
    public virtual float Cutoff { get { return cutoff; } set { cutoff = value; UpdateCoeffs(); } }
    public virtual float SampleRate { get { return sampleRate; } set { sampleRate = value; UpdateCoeffs(); } }

    public abstract float Process(float sample);
    /// <summary>
    /// Each input index writes the same output index, so output needs at least input.Length
    /// entries; the filter state carries from one sample to the next.
    /// </summary>
    public virtual void Process(float[] input, float[] output) { for (int i = 0; i < input.Length; ++i) output[i] = Process(input[i]); }
    protected abstract void UpdateCoeffs();
}

/// <summary>
/// Children run in series, each output feeding the next; with no children Process returns the
/// sample unchanged. Cutoff and SampleRate reach only the children present when they are set.
/// </summary>
public class FilterCascade : Filter
{
    public readonly List<Filter> filters = new List<Filter>();

    public FilterCascade() { }
    public override void Reset() { for (int i = 0; i < filters.Count; ++i) filters[i].Reset(); }
    public override float Cutoff { get { return cutoff; } set { cutoff = value; for (int i = 0; i < filters.Count; ++i) filters[i].Cutoff = value; } }
    public override float SampleRate { get { return sampleRate; } set { sampleRate = value; for (int i = 0; i < filters.Count; ++i) filters[i].SampleRate = value; } }

    public override float Process(float value)
    {
        for (int i = 0; i < filters.Count; ++i) value = filters[i].Process(value);
        return value;
    }

    protected override void UpdateCoeffs() { }
}

/// <summary>
/// Every child gets the same input and the outputs are averaged: postGain is one over the child
/// count, so four children give 0.25 times the sum.
/// </summary>
public class FilterParallel : Filter
{
    public readonly List<Filter> filters = new List<Filter>();
    float postGain;

    public FilterParallel() { }
    public override void Reset() { for (int i = 0; i < filters.Count; ++i) filters[i].Reset(); }
    public override float Cutoff { get { return cutoff; } set { cutoff = value; for (int i = 0; i < filters.Count; ++i) filters[i].Cutoff = value; UpdateCoeffs(); } }
    public override float SampleRate { get { return sampleRate; } set { sampleRate = value; for (int i = 0; i < filters.Count; ++i) filters[i].SampleRate = value; UpdateCoeffs(); } }

    public override float Process(float value)
    {
        float result = 0;
        for (int i = 0; i < filters.Count; ++i) result += filters[i].Process(value);
        // Recomputed per sample so the average stays right if children are added or removed
        // between calls.
        UpdateCoeffs();
        return postGain * result;
    }

    protected override void UpdateCoeffs()
    {
        postGain = 1f / filters.Count;
    }
}

/// <summary>
/// Four ButterworthHighPassFilter stages in series; setting Cutoff or SampleRate here sets all
/// four.
/// </summary>
public class HighpassFilter : FilterCascade
{
    public HighpassFilter()
    {
        filters.Add(new ButterworthHighPassFilter());
        filters.Add(new ButterworthHighPassFilter());
        filters.Add(new ButterworthHighPassFilter());
        filters.Add(new ButterworthHighPassFilter());
    }
}
/// <summary>
/// Limiter based on the design in:
///     Giannoulis D., Massberg M., and Reiss J.,
///     "Digital Dynamic Range Compressor Design – A Tutorial and Analysis".
///     Journal of Audio Engineering Society, Vol. 60 Issue 6, June 2012.
/// </summary>
public class Limiter
{
    private const float LimiterSoftClipHeadroom = 0.05f; // 5%
    /// <summary>
    /// The envelope holds one value per stereo frame, so a chunk may carry at most 8192 frames, or
    /// 16384 floats.
    /// </summary>
    private const int envelopeBufferLength = 2048 * 4;
    private float linearGain = 1f;
    private float thresholdLevel = 1f;
    private float attackTime = 25;
    private float releaseTime = 25;
    private float dBGain;
    private float sampleRate = 44.1e3f;

    private CompositeEnvelopeDetector detector = new CompositeEnvelopeDetector();
    private Delay delay = new Delay(44100, 2); // Two seconds to cover low frequency cycles
    private float[] envelope = new float[envelopeBufferLength];
    /// <summary>
    /// g is the smoothed gain carried across chunks. It starts at 0, so after construction the
    /// output rises at the release rate.
    /// </summary>
    private float g, a, r;


    public Limiter()
    {
        UpdateCoeffs();
    }

    public float Gain
    {
        get { return dBGain; }
        set
        {
            dBGain = value;
            linearGain = Analysis.DecibelToLinear(dBGain);
        }
    }

    public float ThresholdLevel
    {
        get { return thresholdLevel; }
        set
        {
            thresholdLevel = value;
        }
    }

    public float LookaheadTime
    {
        get { return delay.Time; }
        private set { delay.Time = value; }
    }

    public float AttackTime
    {
        get { return attackTime; }
        // The lookahead delay gets the same value, so the audio reaches the gain stage later than
        // the envelope that drives the gain.
        set { attackTime = value; UpdateCoeffs(); LookaheadTime = value; }
    }

    public float ReleaseTime
    {
        get { return releaseTime; }
        set { releaseTime = value; UpdateCoeffs(); }
    }

    public float SampleRate
    {
        get { return sampleRate; }
        set { sampleRate = value; detector.SampleRate = value; delay.SampleRate = value; UpdateCoeffs(); }
    }

    /// <summary>
    /// Works in place on interleaved stereo: even indexes are left, odd are right, and numFrames is
    /// half the array length.
    /// </summary>
    public void Process(float[] chunk)
    {
        int numFrames = chunk.Length / 2;

        // Pre gain
        for (int i = 0; i < chunk.Length; ++i) chunk[i] *= linearGain;

        // Find signal envelope
        detector.Detect(chunk, envelope);
        float threshold = thresholdLevel;
        // Gain aims the envelope at this ceiling; threshold 1 gives 1 / 1.05, about 0.952.
        float ceiling = threshold / (1f + LimiterSoftClipHeadroom);

        // Smoothing and gain reduction.
        for (int i = 0; i < numFrames; ++i)
        {
            // An envelope of 1.904 against ceiling 0.952 asks for gain 0.5; envelopes at or below
            // the ceiling, zero included, ask for 1, so quiet audio is never boosted.
            float desiredGain = Mathf.Min(1f, ceiling / envelope[i]);
            // Attack coefficient when the gain must fall, release coefficient when it may rise.
            float rate = (desiredGain < g) ? a : r;
            g = (1 - rate) * g + rate * desiredGain;
            // The smoothed gain overwrites the envelope in place, turning the buffer into a
            // per-frame gain curve.
            envelope[i] = g;
        }

        // Apply lookahead delay to actual audio.
        delay.Process(chunk, numFrames);

        // Apply envelope and post gain
        float invThreshold = 1f / threshold;
        float postgain = threshold;
        for (int i = 0; i < numFrames; ++i)
        {
            // Dividing by the threshold makes 1 equal the threshold inside SoftClip, and the
            // result is scaled back; with threshold 2 a sample of 1.9 becomes 0.95, passes
            // unchanged and returns as 1.9.
            chunk[2 * i] = SoftClip(invThreshold * chunk[2 * i] * envelope[i]) * postgain;
            chunk[2 * i + 1] = SoftClip(invThreshold * chunk[2 * i + 1] * envelope[i]) * postgain;
        }
    }

    private void UpdateCoeffs()
    {
        // Attack uses half the configured time, so it reacts twice as fast as an equal release;
        // with 25 at 44100, a is about 0.00398 and r about 0.00199 per sample.
        a = 1 - Mathf.Exp(-2200 / (0.5f * attackTime * sampleRate));
        r = 1 - Mathf.Exp(-2200 / (releaseTime * sampleRate));
    }

    /// <summary>
    /// Samples within ±0.95 pass unchanged and larger ones bend toward ±1: an input of 1.0 gives
    /// 0.95 + 0.05 × 0.8 = 0.99, and since FastTanh stays under 1 in magnitude the output stays
    /// under ±1.
    /// </summary>
    private static float SoftClip(float sample)
    {
        float x1 = 1 - LimiterSoftClipHeadroom;  // Start of clipping
        float x2 = 1 - LimiterSoftClipHeadroom;  // End of clipping
        float a = 1f / (1f - x1);
        float b = 1f / (1f - x2);
        if (sample > x1)
        {
            if (x1 < 1f)
                return x1 + (1f - x1) * FastTanh((sample - x1) * a);
            return 1f;
        }
        else if (sample < -x2)
        {
            if (x2 < 1f)
                return -x2 + (1f - x2) * FastTanh((sample + x2) * b);
            return -1f;
        }
        return sample;
    }

    /// <summary>
    /// Odd rational sigmoid of 2x: zero at zero, bounded by ±1 and tending to ±1 for large input;
    /// an input of 1 gives 12 / 15 = 0.8.
    /// </summary>
    private static float FastTanh(float x)
    {
        x *= 2;
        float a = 2 + x * x;
        return x * a / (Mathf.Abs(x) * a + 3);
    }
}

/// <summary>
/// Calculates the root mean square of the signal
/// </summary>
public class RMSEnvelopeDetector
{
    /// <summary>
    /// Kept across Detect calls, so consecutive chunks form one continuous smoothing.
    /// </summary>
    private float rmsLevel = 0;
    private float rmsCoeff;
    private float sampleRate = 44.1e3f;
    private float rmsTime = 5;

    public RMSEnvelopeDetector()
    {
        UpdateCoeffs();
    }

    public float Time
    {
        get { return rmsTime; }
        set { rmsTime = value; UpdateCoeffs(); }
    }

    public float SampleRate
    {
        get { return sampleRate; }
        set { sampleRate = value; UpdateCoeffs(); }
    }

    public void Detect(float[] input, float[] output)
    {
        // Assumes stereo input and output
        int frames = input.Length / 2;
        for (int i = 0; i < frames; ++i)
        {
            float val = input[2 * i] + input[2 * i + 1];
            // Each frame sums left and right and smooths half the square; L = R = 0.5 targets 0.5.
            // One value is written per frame, so output needs input.Length / 2 entries.
            rmsLevel = (1 - rmsCoeff) * rmsLevel + rmsCoeff * 0.5f * val * val;
            output[i] = rmsLevel;
        }
    }

    private void UpdateCoeffs()
    {
        // Time 5 at 44100 gives a coefficient of about 0.00993 per sample.
        rmsCoeff = 1 - Mathf.Exp(-2200 / (rmsTime * sampleRate));
    }
}
public class SynthProcessor
{
    private readonly ObjectPoolList<Voice> voices = new ObjectPoolList<Voice>(32, 32);
    private ISoundSheet sheet;
    protected float sampleRate = 44.1e3f;

    public SynthProcessor() { }

    public ISoundSheet Sheet { get { return sheet; } set { sheet = value; } }
    public virtual float SampleRate { get { return sampleRate; } set { sampleRate = value; } }

    /** Process assuming stereo output */
    public virtual void Process(float[] chunk, int channels)
    {
        int index = 0;
        // The index advances only when the voice stays, because RemoveAt moves the next voice into
        // the current slot.
        while (index < voices.Count)
        {
            Voice voice = voices.ObjectAt(index);
            voice.Process(chunk, channels);
            if (voice.Finished)
                voices.RemoveAt(index);
            else
                index++;
        }
    }

    public void Trigger(float pitch, float duration, float velocity)
    {
        // A recycled voice is reset, which clears its sheet, so Sheet and SampleRate are set again
        // before Trigger, which uses both.
        Voice voice = voices.GetRecycledObject();
        if (voice != null)
        {
            voice.Reset();
            voice.Sheet = Sheet;
            voice.SampleRate = sampleRate;
        }
        else
        {
            voice = new Voice(Sheet);
            voice.SampleRate = sampleRate;
        }
        voices.AddObject(voice);
        voice.Trigger(pitch, duration, velocity);
    }

    /// <summary>
    /// Pitch matches by exact float equality and only the first unreleased match is released, so
    /// two notes at one pitch need two calls.
    /// </summary>
    public void Release(float pitch)
    {
        for (int i = 0; i < voices.Count; ++i)
        {
            Voice voice = voices.ObjectAt(i);
            if (voice.Pitch == pitch && !voice.Released)
            {
                voice.Release();
                break;
            }
        }
    }

    public virtual void Reset()
    {
        voices.Clear();
    }

    /// <summary>
    /// One note: reads the sheet's interleaved samples at a rate ratio with linear interpolation,
    /// holds full level for the note duration, then fades linearly over ReleaseDuration samples.
    /// </summary>
    private class Voice
    {
        /// <summary>
        /// 8820 samples, 0.2 seconds at 44100.
        /// </summary>
        private const int ReleaseDuration = 4410 * 2;
        private double rate;
        private double position;
        private double end;
        private int envelopePointer;
        private ISoundSheet sheet;
        private float velocity;
        private bool isFinished = false;
        private bool isReleased = false;
        private float sampleRate = 44.1e3f;

        public Voice(ISoundSheet sheet)
        {
            this.sheet = sheet;
        }

        public float Pitch { get; private set; }
        public virtual float SampleRate { get { return sampleRate; } set { sampleRate = value; } }
        public bool Finished { get { return isFinished; } set { isFinished = value; } }
        public bool Released { get { return isReleased; } set { isReleased = value; } }
        public ISoundSheet Sheet { get { return sheet; } set { sheet = value; } }

        public void Trigger(float pitch, float duration, float velocity)
        {
            this.Pitch = pitch;

            int keyIndex = sheet.getNearestKeyIndexByNote(Mathf.RoundToInt(pitch));
            float keyFreq = sheet.getFrequencyByKeyIndex(keyIndex);
            float freq = ConversionUtils.noteToFrequency(Mathf.RoundToInt(pitch));

            // The nearest stored key plays at freq / keyFreq; a note at twice the key's frequency
            // advances two source frames per output frame.
            rate = (freq / keyFreq);

            position = sheet.getStartPositionFromKeyIndex(keyIndex);
            end = sheet.getEndPositionFromKeyIndex(keyIndex);

            this.velocity = velocity;
            // Sustain length in output samples; duration 0.5 at 44100 gives 22050 frames at full
            // level.
            envelopePointer = Mathf.RoundToInt(duration * sampleRate);
            isFinished = false;
            isReleased = false;
        }

        public void Release()
        {
            isReleased = true;
            // Only a voice still in sustain is moved to 0; one already fading keeps its negative
            // pointer, so the fade goes on without jumping back.
            if (envelopePointer > 0)
                envelopePointer = 0;
        }

        public void Process(float[] chunk, int channels)
        {
            double p = position; // Store the starting sample

            int ip = (int)p;
            float[] buffer = sheet.decoder.samples;
            // ip is the start frame fixed for this call; delta is the fractional offset from it
            // and grows by rate each frame.
            double delta = p - ip;
            for (int i = 0; i < chunk.Length / channels; ++i)
            {
                // End early if we have no more samples.
                position += rate;
                if (position >= end)
                {
                    isFinished = true;
                    return;
                }

                float e;
                if ((envelopePointer -= 1) >= 0)
                {
                    // Attack is very fast, so just jump right in.
                    e = 1f;
                }
                else
                {
                    if (envelopePointer < -ReleaseDuration)
                    {
                        // This voice is finished, notify the caller.
                        isFinished = true;
                        return;
                    }
                    // A pointer of -4410 gives 0.5; the voice ends once the pointer goes below
                    // -ReleaseDuration.
                    e = 1f + envelopePointer / (float)ReleaseDuration;
                }
                e *= velocity;

                int ip2 = (int)delta;
                double dp2 = delta - ip2;
                delta += rate;
                int j = ((ip + ip2) * Constants.numChannels); // Interleaved index. We want to end up with stereo, so we have to jump the memory appropriately
                if (j >= buffer.Length - 2) // Note: hack to skip the last voice. It should finished earlier, but this is a safety check
                {
                    isFinished = true;
                    return;
                }
                // s1 and s2 are left and right of one frame, s3 and s4 of the next, blended by the
                // fraction dp2.
                float s1 = buffer[j];
                float s2 = buffer[j + 1];
                float s3 = buffer[j + 2];
                float s4 = buffer[j + 3];

                chunk[channels * i + 0] += (float)((s1 + dp2 * (s3 - s1)) * e);
                // Only the first two channels of each output frame are written.
                chunk[channels * i + 1] += (float)((s2 + dp2 * (s4 - s2)) * e);
            }
        }

        public void Dispose()
        {
            sheet = null;
        }

        public void Reset()
        {
            // Clears playback state and the sheet; Sheet must be set again before Trigger.
            position = 0;
            end = 0;
            envelopePointer = 0;
            sheet = null;
            velocity = 0;
            rate = 0;
            isFinished = false;
            isReleased = false;
        }
    }
}

public class TransientDetector : MonoBehaviour
{
    public float transientThreshold = 20;

    public UnityEventWithFloat onTransientDetected;
    public UnityEventWithFloat onInputLevelDecibel;
    public UnityEventWithFloat onInputLevelLinear;
    public static readonly float MinFrequency = iOSAudio.GetProperty("minTransientFrequency");
    public static readonly float MaxFrequency = iOSAudio.GetProperty("maxTransientFrequency");
    private const int LogSize = 11;
    /// <summary>
    /// DftSize is 2048, each window 2047 samples and the hop 1023, so consecutive windows overlap
    /// by about half and each window gives one tracker step.
    /// </summary>
    private const int DftSize = 1 << LogSize;
    private const int WindowSize = DftSize - 1;
    private const int HopSize = WindowSize / 2;
    private const int BinCount = DftSize / 2;
    private const float TransientThreshold = 2.5f;
    private const float MaxTransientEventRate = 10; // events per second
    private float[] magnitudes;
    private int head;
    private int tail; // indexes for ring buffer
    private int binBegin, binEnd;
    private Analysis.Fft fft = new Analysis.Fft(DftSize, Analysis.ComputeWindow(Analysis.WindowType.Blackman, WindowSize));
    /// <summary>
    /// Ring buffer of 8192 first-channel samples; head is the write index, tail the start of the
    /// next window.
    /// </summary>
    float[] buffer = new float[1 << 13];
    float[] chunk = new float[WindowSize];
    EnvelopeTracker env1 = new EnvelopeTracker();
    EnvelopeTracker env2 = new EnvelopeTracker();
    EnvelopeTracker env3 = new EnvelopeTracker();
    float sampleRate = 44100f;
    float value = Single.MinValue;
    public float env1Attack = 1f;
    public float env1Release = 1f;
    public float env2Attack = 50f;
    public float env2Release = 1f;
    public float env3Attack = 10f;
    public float env3Release = 1500f;

    /// <summary>
    /// Inspector values reach the trackers only here, so later edits to these fields have no
    /// effect.
    /// </summary>
    void Start()
    {
        env1.Attack = env1Attack;
        env1.Release = env1Release;
        env2.Attack = env2Attack;
        env2.Release = env2Release;
        env3.Attack = env3Attack;
        env3.Release = env3Release;
    }

    public float Value { get { return value; } }

    /// <summary>
    /// Must be set before Process: it sizes magnitudes, picks the bin range, and runs the trackers
    /// at hops per second, 44100 / 1023 being about 43.1.
    /// </summary>
    public int SampleRate
    {
        get { return (int)sampleRate; }
        set
        {
            sampleRate = value;
            env1.SampleRate = sampleRate / HopSize;
            env2.SampleRate = sampleRate / HopSize;
            env3.SampleRate = sampleRate / HopSize;
            // Floor and ceiling widen the bin range outward so both edge frequencies fall inside.
            binBegin = Mathf.FloorToInt(Analysis.FrequencyToBin(MinFrequency, sampleRate, DftSize));
            binEnd = Mathf.CeilToInt(Analysis.FrequencyToBin(MaxFrequency, sampleRate, DftSize));
            magnitudes = new float[binEnd];
        }
    }

    class EnvelopeTracker
    {
        float value;
        float sampleRate = 44100f;
        double attack = 5;
        double release = 50;
        double m, a, r;

        public EnvelopeTracker() { Reset(0); }

        /// <summary>
        /// Setting Value also sets m, so Reset restarts the smoothing from the given level.
        /// </summary>
        public float Value { get { return value; } set { this.value = value; m = value; } }

        public void Reset(float value = 0) { Value = value; }

        public float Attack { get { return (float)attack; } set { attack = value; UpdateCoeffs(); } }
        public float Release { get { return (float)release; } set { release = value; UpdateCoeffs(); } }
        public float SampleRate { get { return sampleRate; } set { sampleRate = value; UpdateCoeffs(); } }

        public void Process(float input)
        {
            double v = input;
            // With env3's 10 and 1500 at about 43.1 steps per second, a is about 0.994 and r about
            // 0.033, so the level jumps up almost at once and decays over many hops.
            if (m < v)
                m += a * (v - m);
            else
                m += r * (v - m);
            this.value = (float)m;
        }

        void UpdateCoeffs()
        {
            a = 1 - Math.Exp(-2200.000047683716 / (attack * sampleRate));
            r = 1 - Math.Exp(-2200.000047683716 / (release * sampleRate));
        }
    }

    public void Process(float[] data, int channels, int frames)
    {
        // Fill the buffer
        for (int i = 0; i < frames; ++i)
        {
            // Only the first channel of each frame is stored; frames counts frames, not floats.
            buffer[head] = data[i * channels];
            if (++head == buffer.Length)
                head = 0;
        }

        // Process any overlapping windows we have
        int distance = head - tail;
        if (distance < 0)
            distance += buffer.Length;
        // A window runs only while more than WindowSize samples lie past p; with 3000 unread, one
        // window runs and tail moves 1023 ahead, leaving 1977 for the next call.
        for (int p = 0; p < distance - WindowSize; p += HopSize)
        {
            int t = tail;
            for (int i = 0; i < WindowSize; ++i)
            {
                chunk[i] = buffer[t];
                if (++t == buffer.Length)
                    t = 0;
            }
            // Tail moves one hop, not a whole window, which creates the overlap.
            tail = (tail + HopSize) % buffer.Length;

            fft.Compute(chunk, magnitudes, null);

            float maxValue = 0;
            // Bin values are treated as decibels: each is made linear, summed over the band, then
            // converted back.
            for (int j = binBegin; j < binEnd; ++j)
                maxValue += Analysis.DecibelToLinear(magnitudes[j]);
            maxValue = Analysis.LinearToDecibel(maxValue);

            // The band level is capped at 0 dB before smoothing.
            env3.Process(Mathf.Min(0, maxValue));

            onInputLevelDecibel.Invoke(env3.Value);
            onInputLevelLinear.Invoke(Analysis.DecibelToLinear(env3.Value));
        }
    }
}
