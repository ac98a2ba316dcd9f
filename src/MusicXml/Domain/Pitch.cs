/*
 * Pitch as step letter, octave and alteration in semitones; Step starts as the null character
 * until set.
 */
namespace MusicXml.Domain
{
    public class Pitch
    {
        internal Pitch()
        {
            Alter = 0;
            Octave = 0;
            Step = '\0';
        }

        public int Alter { get; internal set; }

        public int Octave { get; internal set; }

        public char Step { get; internal set; }
    }
}
