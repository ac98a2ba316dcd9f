/*
 * Smooths a control value with three parallel one-pole integrators whose weighted sum forms a
 * glide, and Slope ramps linearly to a target; both recompute coefficients in setters.
 */
using System;
using UnityEngine;

/// <summary>
/// Pitch Smoothing using multidelay components, from the paper:
///     Udo Zölzer; Xavier Amatriain; 
///     DAFX: digital audio effects / edited by Udo Zölzer ... [et al.],
///     Wiley, New York, 2002, ISBN: 047149078X.
/// </summary>
public class Glide
{
    private float sampleRate = 44.1e3f;
    private double time = 5;
    private double acoef, bcoef, ccoef;
    private double again, bgain, cgain;
    private double areg, breg, creg, oreg;

    public Glide()
    {
        Rate = (float)time;
    }

    public float SampleRate
    {
        get { return sampleRate; }
        set { sampleRate = value; Rate = (float)time; }
    }

    public float Rate
    {
        get { return (float)time; }
        set
        {
            time = value;
            // Time 5 at 44100 gives T60 = 10 + 220.5 / 3.5 = 73 and glideval of about 0.967.
            double T60 = 10 + time / 1000 * sampleRate / 3.5; // Smoothing time recalibration
            double glideval = 1 - 2.4 / T60;
            double glideval2 = 0.999;
            acoef = glideval;
            bcoef = glideval * glideval2;
            ccoef = glideval * glideval2 * glideval2;
            // For coefficients near 1, -1 / ln c is close to 1 / (1 - c), so this gain keeps the
            // steady-state output close to the input.
            again = 1 / (-1 / (Math.Log(glideval) + 2 * Math.Log(glideval2)) + 2 / (Math.Log(glideval) + Math.Log(glideval2)) - 1 / Math.Log(glideval));
            bgain = -2 * again;
            cgain = again;
            // Registers are rescaled from the last output so a rate change does not make the
            // output jump.
            areg = oreg / (1 - acoef);
            breg = oreg / (1 - bcoef);
            creg = oreg / (1 - ccoef);
        }
    }

    public void Initialize(float init)
    {
        // Loads the steady state for a constant input init, so output starts near init instead of
        // gliding up from 0.
        areg = init / (1 - acoef);
        breg = init / (1 - bcoef);
        creg = init / (1 - ccoef);
    }

    public float Process(float value)
    {
        areg = acoef * areg + value;
        breg = bcoef * breg + value;
        creg = ccoef * creg + value;
        oreg = again * areg + bgain * breg + cgain * creg;
        return (float)oreg;
    }
}

public class Slope
{
    float level = 0;
    float target = 0;
    float step = 0;
    float time = 10;
    float sampleRate = 44100;

    public Slope() { }
    
    public float Process()
    {
        if (Mathf.Abs(target - level) <= Mathf.Abs(step))
        {
            level = target;
            step = 0;
        }
        else
        {
            level += step;
        }
        return level;
    }

    public void Reset(float value)
    {
        level = target = value;
        step = 0;
    }

    public float Target { get { return target; } set { target = value; updateStep(); } }
    public float Level { get { return level; } set { level = value; updateStep(); } }
    public float Time { get { return time; } set { time = value; updateStep(); } }
    public float SampleRate { get { return sampleRate; } set { sampleRate = value; updateStep(); } }

    void updateStep()
    {
        // Time is in milliseconds: 10 ms at 44100 is 441 samples, so a jump from 0 to 1 moves 1 /
        // 441 per call.
        float N = 0.001f * time * sampleRate; // Time in samples
        step = (target - level) / N;
    }
}
