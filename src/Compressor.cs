/*
 * Compresses interleaved stereo chunks. Process first applies linear input gain and measures a
 * per-frame envelope. It turns that envelope into a smoothed gain curve and delays the audio by
 * the lookahead time. The delayed audio is then multiplied by the curve, so gain changes land
 * before the transients that caused them.
 */
using UnityEngine;

public class Compressor
{
    float sampleRate = 44100.0f;

    float gain = 1.0f;
    float compressorSlope = 1.0f;
    float thresholdLevel;

    float attackTime = 25.0f;
    float releaseTime = 25.0f;

    float a, r, g;

    RMSEnvelopeDetector detector = new RMSEnvelopeDetector();
    /// <summary>
    /// Holds 44100 frames per channel; the lookahead must fit in that.
    /// </summary>
    Delay delay = new Delay(44100, 2);

    /// <summary>
    /// Reused for both the envelope and the gain curve, so a chunk may hold at most 8192 frames.
    /// </summary>
    float[] envelope = new float[8192];

    public Compressor()
    {
        UpdateCoeffs();
    }

    public float Gain
    {
        get { return gain; }
        set { gain = value; }
    }

    public float ThresholdLevel
    {
        get { return thresholdLevel; }
        set { thresholdLevel = value; }
    }

    public float CompressorSlope
    {
        get { return compressorSlope; }
        set { compressorSlope = value; }
    }

    public float LookaheadTime
    {
        get { return delay.Time; }
        private set { delay.Time = value; }
    }

    public float AttackTime
    {
        get { return attackTime; }
        set
        {
            attackTime = value;
            UpdateCoeffs();
            // Lookahead always equals the attack time in milliseconds.
            LookaheadTime = value;
        }
    }

    public float ReleaseTime
    {
        get { return releaseTime; }
        set
        {
            releaseTime = value;
            UpdateCoeffs();
        }
    }

    public float SampleRate
    {
        get { return sampleRate; }
        // The attack and release coefficients are recomputed here for the new rate.
        set
        {
            sampleRate = value;
            detector.SampleRate = value;
            delay.SampleRate = value;
            UpdateCoeffs();
        }
    }

    public void Process(float[] chunk)
    {
        int frames = chunk.Length / 2;

        for (int i = 0; i < chunk.Length; ++i)
        {
            chunk[i] *= gain;
        }

        detector.Detect(chunk, envelope);

        for (int i = 0; i < frames; ++i)
        {
            float env = envelope[i];

            // Treated as power (10·log10). For example, an envelope of 0.4 gives about -4 dB, and
            // with threshold -10 and slope 0.5 the target is 0.5·(-10+4) = -3 dB, about 0.708
            // linear.
            float gainInDecibel = 10.0f * Mathf.Log10(env);
            // Capped at 0 dB, so below the threshold the gain only returns toward unity and never
            // boosts.
            float gainOutDecibel = Mathf.Min(0.0f, compressorSlope * (thresholdLevel - gainInDecibel));
            float gainOutLinear = Mathf.Pow(10.0f, 0.05f * gainOutDecibel);

            // A falling target uses the attack rate, a rising one the release rate.
            float coeff = gainOutLinear < g ? a : r;
            g = (1.0f - coeff) * g + coeff * gainOutLinear;
            envelope[i] = g;
        }

        delay.Process(chunk, frames);

        for (int i = 0; i < frames; ++i)
        {
            chunk[2 * i] *= envelope[i];
            chunk[2 * i + 1] *= envelope[i];
        }
    }

    private void UpdateCoeffs()
    {
        a = 1.0f - Mathf.Exp(-2200.0f / (attackTime * sampleRate));
        r = 1.0f - Mathf.Exp(-2200.0f / (releaseTime * sampleRate));
    }
}
