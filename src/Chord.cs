/// <summary>
/// Holds one chord event: an id, a start and length, a volume of 1 by default, and a strum
/// direction of Down unless one is given.
/// </summary>
public class Chord
{
    public readonly string id;
    public float length;
    public float start;
    public float volume = 1;

    public enum StrumDirection
    {
        Up,
        Down,
    }

    public StrumDirection strum = StrumDirection.Down;

    /// <summary>
    /// Leaves start at 0, so this form suits chords whose position is set later or is not used.
    /// </summary>
    public Chord(string id, float length, StrumDirection strum = StrumDirection.Down)
    {
        this.id = id;
        this.length = length;
        this.strum = strum;
    }

    public Chord(string id, float start, float length, StrumDirection strum = StrumDirection.Down)
    {
        this.id = id;
        this.start = start;
        this.length = length;
        this.strum = strum;
    }
}
