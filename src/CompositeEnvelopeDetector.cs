/*
 * Follows the per-frame peak of an interleaved stereo buffer. Each new peak seeds a quadratic
 * curve (bigr, bigs, bigt) stepped forward every frame, and a one-pole attack/release smoother
 * follows that curve.
 */
using UnityEngine;

public class CompositeEnvelopeDetector
{
    float sampleRate = 44100.0f;
    float attackTime = 50.0f;
    float releaseTime = 50.0f;

    float a, r;

    float peak;
    float bigr, bigs, bigt;
    float time;

    public CompositeEnvelopeDetector()
    {
        UpdateCoeffs();
    }

    public float AttackTime
    {
        get { return attackTime; }
        set
        {
            attackTime = value;
            UpdateCoeffs();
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
        set
        {
            sampleRate = value;
            UpdateCoeffs();
        }
    }

    /// <summary>
    /// input holds interleaved stereo samples; output must hold at least input.Length / 2 values,
    /// one per frame.
    /// </summary>
    public void Detect(float[] input, float[] output)
    {
        int frames = input.Length / 2;

        for (int i = 0; i < frames; ++i)
        {
            // Louder of the two channels, so both share one envelope.
            float trap = Mathf.Max(Mathf.Abs(input[2 * i]), Mathf.Abs(input[2 * i + 1]));

            // The curve is reseeded only when the signal rises above its current value; otherwise
            // it keeps evolving from earlier state.
            if (trap > bigr)
            {
                float x = trap;
                float y = x + 0.1f * (0f - x);
                float d2w = 2f * (x - 2f * y);
                float dw = (0f - x - d2w) / time;
                float d3w = d2w / (time * time);

                bigr = x;
                bigs = dw + d3w;
                bigt = 2.0f * d3w;
            }

            // Attack when the target is above the smoothed peak, release when it is below.
            float coeff = bigr > peak ? a : r;
            peak = (1.0f - coeff) * peak + coeff * bigr;
            output[i] = peak;

            bigr += bigs;
            bigs += bigt;
        }
    }

    private void UpdateCoeffs()
    {
        // The 2200 factor gives a 10%-to-90% rise in the given milliseconds; at 50 ms and 44100
        // Hz, a is about 0.000997.
        a = 1.0f - Mathf.Exp(-2200.0f / (attackTime * sampleRate));
        r = 1.0f - Mathf.Exp(-2200.0f / (releaseTime * sampleRate));
        // Curve length in frames, four times the attack time: 8820 at the defaults.
        time = 4.0f * attackTime * 0.001f * sampleRate;
    }
}
