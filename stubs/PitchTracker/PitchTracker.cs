// Stand-in for the pitch tracker library: a small autocorrelation (normalised square difference) detector.
using System;

namespace Pitch
{
    public class PitchTracker
    {
        public delegate void PitchDetectedHandler(PitchTracker sender, PitchRecord pitchRecord);

        public event PitchDetectedHandler PitchDetected;

        public class PitchRecord
        {
            public int FrameIndex;
            /// <summary>Detected frequency in Hz, 0 when none.</summary>
            public float Pitch;
            /// <summary>Nearest MIDI note, 0 when no pitch was found.</summary>
            public int MidiNote;
            /// <summary>Offset from MidiNote in cents (-50 to 50).</summary>
            public int MidiCents;
        }

        private const float MinFrequency = 50f;
        private const float MaxFrequency = 1600f;
        private const float Clarity = 0.5f;
        private const float KeyMaximumRatio = 0.9f;

        private int frameIndex;
        private float[] nsdf = new float[0];

        public double SampleRate { get; set; } = 44100.0;

        /// <summary>Peak level below which a buffer counts as silence.</summary>
        public float DetectLevelThreshold { get; set; } = 0.01f;

        public void Reset()
        {
            frameIndex = 0;
        }

        /// <summary>Looks for a pitch in the first count samples and reports the result.</summary>
        public void Process(float[] samples, int count)
        {
            var record = new PitchRecord { FrameIndex = frameIndex };
            float frequency = Detect(samples, count);
            if (frequency > 0)
            {
                double midi = 69 + 12 * Math.Log(frequency / 440.0, 2);
                record.Pitch = frequency;
                record.MidiNote = (int)Math.Round(midi);
                record.MidiCents = (int)Math.Round(100 * (midi - record.MidiNote));
            }
            frameIndex += count;
            PitchDetected?.Invoke(this, record);
        }

        private float Detect(float[] x, int count)
        {
            float level = 0;
            for (int i = 0; i < count; i++) level = Math.Max(level, Math.Abs(x[i]));
            if (level < DetectLevelThreshold) return 0;

            int minLag = Math.Max(2, (int)(SampleRate / MaxFrequency));
            int maxLag = Math.Min(count / 2, (int)(SampleRate / MinFrequency));
            if (maxLag <= minLag) return 0;
            if (nsdf.Length < maxLag + 2) nsdf = new float[maxLag + 2];
            for (int lag = 0; lag <= maxLag + 1; lag++)
            {
                double r = 0, m = 0;
                for (int j = 0; j + lag < count; j++)
                {
                    r += x[j] * x[j + lag];
                    m += x[j] * x[j] + x[j + lag] * x[j + lag];
                }
                nsdf[lag] = m > 0 ? (float)(2 * r / m) : 0;
            }

            // Maxima of the positive lobes after the first fall below zero; the first one close to
            // the highest gives the period, which keeps octave errors away.
            int best = -1, first = -1;
            int lagStart = 1;
            while (lagStart <= maxLag && nsdf[lagStart] > 0) lagStart++;
            for (int lag = Math.Max(lagStart, minLag); lag <= maxLag; lag++)
                if (nsdf[lag] > 0 && nsdf[lag] >= nsdf[lag - 1] && nsdf[lag] > nsdf[lag + 1] && (best < 0 || nsdf[lag] > nsdf[best]))
                    best = lag;
            if (best < 0 || nsdf[best] < Clarity) return 0;
            for (int lag = Math.Max(lagStart, minLag); lag <= best; lag++)
                if (nsdf[lag] >= KeyMaximumRatio * nsdf[best] && nsdf[lag] >= nsdf[lag - 1] && nsdf[lag] > nsdf[lag + 1])
                {
                    first = lag;
                    break;
                }

            float a = nsdf[first - 1], b = nsdf[first], c = nsdf[first + 1];
            float d = a - 2 * b + c;
            float period = first + (d != 0 ? 0.5f * (a - c) / d : 0);
            return (float)(SampleRate / period);
        }
    }
}
