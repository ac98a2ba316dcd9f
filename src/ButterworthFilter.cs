/*
 * Provides second-order Butterworth low-pass and high-pass filters that share one clamped cutoff
 * and one difference equation. Each subclass only derives the coefficients from the cutoff and
 * sample rate.
 */
using UnityEngine;

public abstract class ButterworthFilter : Filter
{
    protected const float MinCutoffFrequency = 20f;
    protected const float SQRT_2 = 1.4142135f;

    protected float a1, a2, a3, b1, b2, b3;
    protected float x1, x2;
    protected float y1, y2;

    protected ButterworthFilter()
    {
    }

    public override void Reset()
    {
        // Only the history is cleared; the coefficients are derived again from the current cutoff.
        x1 = x2 = 0.0f;
        y1 = y2 = 0.0f;
        UpdateCoeffs();
    }

    /// <summary>
    /// Clamped to 20 Hz and 0.4 of the sample rate (17640 Hz at 44100), which keeps the tangent
    /// argument below pi/2 so it stays finite.
    /// </summary>
    public override float Cutoff
    {
        get { return cutoff; }
        set
        {
            if (value < MinCutoffFrequency)
            {
                value = MinCutoffFrequency;
            }
            else if (value > 0.4f * SampleRate)
            {
                value = 0.4f * SampleRate;
            }

            base.Cutoff = value;
        }
    }

    public override float Process(float sample)
    {
        float x = sample;
        // a1..a3 weight the current and past inputs, and b1..b2 weight the past outputs.
        float y = a1 * x + a2 * x1 + a3 * x2 - b1 * y1 - b2 * y2;

        x2 = x1;
        x1 = x;
        y2 = y1;
        y1 = y;

        return y;
    }
}

public class ButterworthLowPassFilter : ButterworthFilter
{
    public ButterworthLowPassFilter()
    {
    }

    protected override void UpdateCoeffs()
    {
        // Bilinear-transform prewarp: c is the cotangent of pi·fc/fs, so a higher cutoff gives a
        // smaller c.
        float c = 1.0f / Mathf.Tan(Mathf.PI * cutoff / sampleRate);
        a1 = 1.0f / (1.0f + SQRT_2 * c + c * c);
        a2 = 2f * a1;
        a3 = a1;
        b1 = 2.0f * (1.0f - c * c) * a1;
        b2 = (1.0f - SQRT_2 * c + c * c) * a1;
    }
}

public class ButterworthHighPassFilter : ButterworthFilter
{
    public ButterworthHighPassFilter()
    {
    }

    protected override void UpdateCoeffs()
    {
        // For the high-pass case c is the tangent itself, which mirrors the low-pass coefficients.
        float c = Mathf.Tan(Mathf.PI * cutoff / sampleRate);
        a1 = 1.0f / (1.0f + SQRT_2 * c + c * c);
        a2 = -2f * a1;
        a3 = a1;
        b1 = 2.0f * (c * c - 1.0f) * a1;
        b2 = (1.0f - SQRT_2 * c + c * c) * a1;
    }
}
