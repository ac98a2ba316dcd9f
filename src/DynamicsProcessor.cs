/*
 * Processes interleaved stereo in 32-frame chunks. Each chunk is high-passed per channel and
 * copied into a scratch buffer for the limiter, then copied back. Afterwards the whole buffer is
 * scaled by the post gain in decibels.
 */
using System;
using UnityEngine;

public class DynamicsProcessor {

    const int Channels = 2;
    const int ChunkFrames = 32;

    float sampleRate = 44100.0f;
    float preGain = 0.0f;
    float postGain = 0.0f;

    BiquadFilter hpfL = new BiquadFilter();
    BiquadFilter hpfR = new BiquadFilter();

    public bool ShouldFilterOutput
    {
        get;
        set;
    }

    public DynamicsProcessor()
    {
        // Pushes the default rate into the limiter; the high-pass filters keep their own rate.
        SampleRate = sampleRate;
        hpfL.Type = BiquadFilter.BiquadType.HPF;
        hpfR.Type = BiquadFilter.BiquadType.HPF;
        // The low-cut is read once here, so later changes need a new processor.
        hpfL.Cutoff = iOSAudio.GetProperty("lowCut");
        hpfR.Cutoff = iOSAudio.GetProperty("lowCut");
        limiter.AttackTime = 50.0f;
        limiter.ReleaseTime = 100.0f;
        limiter.Gain = 0.0f;
    }

    /// <summary>
    /// Field initialisers run before the constructor body, so this exists when the constructor
    /// configures it.
    /// </summary>
    Limiter limiter = new Limiter();

    public float Gain
    {
        get { return limiter.Gain; }
        set
        {
            Debug.Log("Pre gain " + value + "dB\n");
            limiter.Gain = value;
        }
    }

    public float PostGain
    {
        get { return postGain; }
        set
        {
            Debug.Log("Post gain " + value + "dB\n");
            postGain = value;
        }
    }

    public float SampleRate
    {
        get { return sampleRate; }
        set
        {
            sampleRate = value;
            limiter.SampleRate = sampleRate;
        }
    }

    /// <summary>
    /// One scratch chunk reused on every call, so Process must not run concurrently on one
    /// instance.
    /// </summary>
    float[] buffer = new float[Channels * ChunkFrames];

    public void Process(float[] data)
    {
        // data.Length must be a multiple of 64 samples, because each pass touches a full chunk.
        for (int i = 0; i < data.Length; i += Channels * ChunkFrames)
        {
            for (int j = i; j < i + Channels * ChunkFrames; j += 2)
            {
                data[j] = hpfL.Process(data[j]);
                data[j+1] = hpfR.Process(data[j+1]);
            }
            Array.Copy(data, i, buffer, 0, Channels * ChunkFrames);
            limiter.Process(buffer);
            Array.Copy(buffer, 0, data, i, Channels * ChunkFrames);
        }
        // Converted once per call and applied to both channels of every frame after limiting.
        float postGainLinear = Analysis.DecibelToLinear(postGain);
        for (int i = 0; i < data.Length; i += 2)
        {
            data[i] *= postGainLinear;
            data[i + 1] *= postGainLinear;
        }
    }
}
