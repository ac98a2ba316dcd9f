/*
 * Delays interleaved audio in place with a circular buffer. Process writes at head and reads at
 * tail, and both advance together. The distance between them, set from the time in milliseconds,
 * is the delay.
 */
using UnityEngine;

public class Delay
{
    const int DefaultCapacity = 1024;

    public readonly int Channels;

    private int head;
    private int tail;
    private float time;
    private float sampleRate = 44100;

    private float[] buffer;

    public Delay(int capacity = DefaultCapacity, int channels = 2)
    {
        Channels = channels;
        buffer = new float[channels * capacity];
    }

    public float Time
    {
        get { return time; }
        set
        {
            time = value;
            UpdateLength();
        }
    }

    public float SampleRate
    {
        get { return sampleRate; }
        set
        {
            // The stored delay length is not recomputed here; a new rate takes effect only when
            // Time is next set.
            sampleRate = value;
        }
    }

    public void Process(float[] input, int frames)
    {
        for (int i = 0; i < Channels * frames; ++i)
        {
            buffer[head] = input[i];
            // The write happens before the read, so with zero delay head equals tail and the
            // output equals the input.
            input[i] = buffer[tail];

            head++;
            if (head >= buffer.Length)
            {
                head -= buffer.Length;
            }

            tail++;
            if (tail >= buffer.Length)
            {
                tail -= buffer.Length;
            }
        }
    }

    private void UpdateLength()
    {
        // Whole frames times channels, e.g. 25 ms at 44100 Hz gives 1103 frames, or 2206 samples.
        int samples = Channels * Mathf.RoundToInt(time * 0.001f * sampleRate);
        int newTail = head - samples;
        if (newTail < 0)
        {
            newTail += buffer.Length;
        }
        // If the delay exceeds the buffer, newTail stays negative and the previous tail is kept.
        if (newTail >= 0 && newTail < buffer.Length)
        {
            tail = newTail;
        }
    }
}
