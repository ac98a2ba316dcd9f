/*
 * Maps normalized 0–1 values onto ranges, either linearly or exponentially, and maps linear values
 * back.
 */
using System;
using Mathf = UnityEngine.Mathf;

public static class Mapping
{
    // mapping
    public static float mapLinear(float normalized, float min, float max)
    {
        return min + (normalized * (max - min));
    }
    public static float mapLinearInv(float value, float min, float max)
    {
        return (value - min) / (max - min);
    }
    public static float mapExp(float normalized, float min, float max)
    {
        // Computes min·(max/min)^normalized, so 20 to 20000 at 0.5 gives about 632; min must be
        // nonzero.
        return min * (float)Math.Exp(normalized * Math.Log(max/min));
    }
}
