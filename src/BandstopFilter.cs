/*
 * Stops the band between LowCutoff and HighCutoff: the sum of a low-pass below the band and a
 * high-pass above it.
 */
public class BandstopFilter : Filter
{
    private readonly ButterworthLowPassFilter lowPass = new ButterworthLowPassFilter();
    private readonly ButterworthHighPassFilter highPass = new ButterworthHighPassFilter();

    public BandstopFilter()
    {
        LowCutoff = 100f;
        HighCutoff = 1000f;
    }

    public float LowCutoff { get { return lowPass.Cutoff; } set { lowPass.Cutoff = value; } }
    public float HighCutoff { get { return highPass.Cutoff; } set { highPass.Cutoff = value; } }

    public override float SampleRate
    {
        get { return sampleRate; }
        set { sampleRate = value; lowPass.SampleRate = value; highPass.SampleRate = value; }
    }

    public override void Reset() { lowPass.Reset(); highPass.Reset(); }

    public override float Process(float sample)
    {
        return lowPass.Process(sample) + highPass.Process(sample);
    }

    protected override void UpdateCoeffs() { }
}
