public class Smoothing
{
    private float a;
    private float b;
    private float m;

    //=============================================================================
    //
    // Public
    //
    //=============================================================================

    public float Amount
    {
        get { return a; }
        set { a = value; b = 1f - value; }
    }

    /**
    * @param amount, optional: the weight of the old value relative to the new one [0..1]
    */
    public Smoothing (float amount = 0.5f)
    {	
        Amount = amount;
    }

    public void Reset (float value = 0f)
    {
        m = value;
    }

    public float Process (float value)
    {
        m = value * b + m * a;
        return m;
    }
}
