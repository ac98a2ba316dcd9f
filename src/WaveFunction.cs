/*
 * Basic waveforms evaluated at a phase within one cycle, expected in 0–1: bipolar shapes span -1
 * to 1 and unipolar shapes span 0 to 1.
 */
using System;
using UnityEngine;

public static class WaveFunction
{
    /*
     *  Bi-polar wave functions
     */
    public static float biTriangle(float phase)
    {
        // Rises from -1 at phase 0 to 1 at 0.5, then falls back; 0.25 gives 0.
        return (0.5f > phase) ? phase * 4f - 1f : 3f - phase * 4f;
    }

    public static float biSinus(float phase)
    {
        return (float)Math.Sin(phase * Math.PI * 2);
    }

    public static float biSawtooth(float phase)
    {
        return (phase * 2) - 1;
    }
    public static float biSquare(float phase, float width=0.5f)
    {
        // width sets the duty cycle, so 0.25 keeps the output high for the first quarter.
        return (phase < width)? 1f : - 1f;
    }

    /*
     *  Uni-polar wave functions
     */
    public static float normTriangle(float phase)
    {
        // Peaks at 1 at phase 0.5; 0.75 gives 0.5.
        return (0.5f > phase)? phase * 2f : 2f - phase * 2f;
    }
    public static float normSinus(float phase)
    {
        // The sine is halved and shifted up, so phase 0 gives 0.5 and 0.25 gives 1.
        return (float)Math.Sin(phase * Math.PI * 2) * 0.5f + 0.5f;
    }
    public static float normSawtooth(float phase)
    {
        return phase;
    }
    public static float normSquare(float phase, float width=0.5f)
    {
        return (phase < width)? 1f : 0f;
    }
}
