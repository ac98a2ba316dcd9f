/*
 * Implements a configurable second-order IIR filter whose coefficients are rebuilt whenever the
 * type, Q, gain or inherited cutoff changes. UpdateCoeffs turns these settings into five
 * coefficients normalised by the output term. Process then runs one sample at a time through a
 * two-sample input and output history.
 */
using System;
using UnityEngine;

public class BiquadFilter : Filter
{
    public enum BiquadType { LPF, HPF, BPF, Notch, Peak, LSH, HSH };
    private BiquadType type;

    double q, dBGain;

    /// <summary>
    /// Normalised coefficients: a0..a2 weight the current and past inputs, and a3..a4 weight the
    /// past outputs that are subtracted.
    /// </summary>
    double a0, a1, a2, a3, a4;
    /// <summary>
    /// Last two inputs and outputs, kept per instance, so each channel needs its own filter.
    /// </summary>
    double x1, x2, y1, y2;

    /// <summary>
    /// With Q at 0 the bandwidth term (1 - q) is 1, so the default response spans one octave.
    /// </summary>
    public BiquadFilter()
    {
        cutoff = 1000f;
        q = 0;
        dBGain = 0;
        UpdateCoeffs();
    }

    public BiquadType Type
    {
        get { return type; }
        set
        {
            type = value;
            UpdateCoeffs();
        }
    }

    public float Q
    {
        get { return (float)q; }
        set
        {
            q = value;
            UpdateCoeffs();
        }
    }

    // dB
    public float Gain
    {
        get { return (float)dBGain; }
        set
        {
            dBGain = value;
            UpdateCoeffs();
        }
    }

    public override void Reset()
    {
        // Zeroing the coefficients would silence the filter, so they are recomputed right after.
        a0 = a1 = a2 = a3 = a4 = 0;
        x1 = x2 = y1 = y2 = 0;
        UpdateCoeffs();
    }

    public override float Process(float input)
    {
        double val = input;
        // Direct form I: the feedback terms are subtracted because UpdateCoeffs keeps the
        // denominator signs unchanged.
        double res = a0 * val + a1 * x1 + a2 * x2 - a3 * y1 - a4 * y2;
        x2 = x1;
        x1 = val;
        y2 = y1;
        y1 = res;
        return (float)res;
    }

    protected override void UpdateCoeffs()
    {
        // Half the decibel gain in amplitude, e.g. 6 dB gives about 1.41; only Peak and the
        // shelves use it.
        double a = Math.Pow(10, dBGain / 40);
        // Angular frequency per sample, e.g. 1000 Hz at 44100 Hz gives about 0.1425 rad.
        double w0 = 2 * Math.PI * cutoff / sampleRate;
        double similaritySin = Math.Sin(w0);
        double similarityCos = Math.Cos(w0);
        double alpha = similaritySin * Math.Sinh(Math.Log(2) / 2 * (1 - q) * w0 / similaritySin);
        // The shelves use sqrt(2a) times the sine of w0, which is the shelf form with slope fixed
        // at 1, so Q has no effect on LSH or HSH.
        double AS = Math.Sqrt(2 * a);

        double tmp_a0 = 0;
        double tmp_a1 = 0;
        double tmp_a2 = 0;
        double tmp_b0 = 0;
        double tmp_b1 = 0;
        double tmp_b2 = 0;

        switch (type)
        {
            case BiquadType.LPF:
                tmp_b0 = (1 - similarityCos) / 2;
                tmp_b1 = 1 - similarityCos;
                tmp_b2 = (1 - similarityCos) / 2;
                tmp_a0 = 1 + alpha;
                tmp_a1 = -2 * similarityCos;
                tmp_a2 = 1 - alpha;
                break;
            case BiquadType.HPF:
                tmp_b0 = (1 + similarityCos) / 2;
                tmp_b1 = -(1 + similarityCos);
                tmp_b2 = (1 + similarityCos) / 2;
                tmp_a0 = 1 + alpha;
                tmp_a1 = -2 * similarityCos;
                tmp_a2 = 1 - alpha;
                break;
            case BiquadType.BPF:
                tmp_b0 = alpha;
                tmp_b1 = 0;
                tmp_b2 = -alpha;
                tmp_a0 = 1 + alpha;
                tmp_a1 = -2 * similarityCos;
                tmp_a2 = 1 - alpha;
                break;
            case BiquadType.Notch:
                tmp_b0 = 1;
                tmp_b1 = -2 * similarityCos;
                tmp_b2 = 1;
                tmp_a0 = 1 + alpha;
                tmp_a1 = -2 * similarityCos;
                tmp_a2 = 1 - alpha;
                break;
            case BiquadType.Peak:
                tmp_b0 = 1 + (alpha * a);
                tmp_b1 = -2 * similarityCos;
                tmp_b2 = 1 - (alpha * a);
                tmp_a0 = 1 + (alpha / a);
                tmp_a1 = -2 * similarityCos;
                tmp_a2 = 1 - (alpha / a);
                break;
            case BiquadType.LSH:
                tmp_b0 = a * ((a + 1) - (a - 1) * similarityCos + AS * similaritySin);
                tmp_b1 = 2 * a * ((a - 1) - (a + 1) * similarityCos);
                tmp_b2 = a * ((a + 1) - (a - 1) * similarityCos - AS * similaritySin);
                tmp_a0 = (a + 1) + (a - 1) * similarityCos + AS * similaritySin;
                tmp_a1 = -2 * ((a - 1) + (a + 1) * similarityCos);
                tmp_a2 = (a + 1) + (a - 1) * similarityCos - AS * similaritySin;
                break;
            case BiquadType.HSH:
                tmp_b0 = a * ((a + 1) + (a - 1) * similarityCos + AS * similaritySin);
                tmp_b1 = -2 * a * ((a - 1) + (a + 1) * similarityCos);
                tmp_b2 = a * ((a + 1) + (a - 1) * similarityCos - AS * similaritySin);
                tmp_a0 = (a + 1) - (a - 1) * similarityCos + AS * similaritySin;
                tmp_a1 = 2 * ((a - 1) - (a + 1) * similarityCos);
                tmp_a2 = (a + 1) - (a - 1) * similarityCos - AS * similaritySin;
                break;
        }
        // Dividing by the leading denominator term makes it 1, so Process needs no division per
        // sample.
        a0 = tmp_b0 / tmp_a0;
        a1 = tmp_b1 / tmp_a0;
        a2 = tmp_b2 / tmp_a0;
        a3 = tmp_a1 / tmp_a0;
        a4 = tmp_a2 / tmp_a0;
    }
}
