/// <summary>
/// Holds one melody note: an integer pitch, volume, start and length.
/// </summary>
public class MelodyNote
{
    public int pitch;
    public float volume;
    public float length;
    public float start;

	/// <summary>
	/// start stays 0 with this constructor.
	/// </summary>
	public MelodyNote(int p, float v, float l)
	{
		pitch = p;
		volume = v;
        length = l;
	}

	public MelodyNote(int p, float v, float s, float l)
	{
		pitch = p;
        volume = v;
        start = s;
		length = l;
	}

	public void addLength(float len)
	{
		length += len;
	}

    /// <summary>
    /// Returns a new note with pitch raised by 7 and the same volume, start and length, leaving
    /// this note unchanged; the Down version subtracts 7.
    /// </summary>
    public MelodyNote GetUpTransposedNoteFromThis()
    {
        return new MelodyNote(this.pitch + 7, this.volume, this.start, this.length);
    }

    public MelodyNote GetDownTransposedNoteFromThis()
    {
        return new MelodyNote(this.pitch - 7, this.volume, this.start, this.length);
    }

    public override string ToString()
    {
        return string.Format("[{0}:{1},{2}]", pitch, start, length);
    }
}
