/*
 * Decides which chords of a song row are enabled (shown at full strength and counted).
 */
public interface IChordPolicy
{
    bool IsEnabledChord(string chord);
}
