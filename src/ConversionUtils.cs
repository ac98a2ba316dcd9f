/*
 * Converts MIDI note numbers to frequencies in hertz, and converts linear gain to and from
 * decibels using base-10 logarithms and powers.
 */
using System;

// Converts between midi note values to frequency and back
public static class ConversionUtils
{
    // Converts a midi note value to it's corresponding frequency value.
    // Note values range from 0 to 127.
    //    0 is the lowest frequency
    //  127 is the highest frequency
    //   69 is 440 hz
    //   60 is 261.626 hz
    public static float noteToFrequency(int note=60)
    {
        // (note + 3) / 12 - 6 equals (note - 69) / 12 octaves from A440, so note 81 gives 2^1 and
        // therefore 880 Hz.
        return (440f * (float)Math.Pow(2, (note + 3d) / 12d - 6d));
    }

    // converts a linear scalar value to decibels
    public static float lin2db(float lin)
    {
        if (lin < float.Epsilon)
        {
            return 20f * (float)(Math.Log(float.Epsilon) / Math.Log(10));
        }
        // 20·log10(lin): a gain of 10 gives 20 dB and 0.5 gives about -6 dB, while zero and
        // negative input are clamped to the value for float.Epsilon.
        return 20f * (float)(Math.Log(lin) / Math.Log(10));
    }

    // converts a decibel value to a linear scalar value
    public static float db2lin(float db)
    {
        // Inverse of lin2db, so -20 dB gives 0.1.
        return (float)Math.Pow(10, db / 20d);
    }
}
