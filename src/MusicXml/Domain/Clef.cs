/*
 * Clef sign and staff line, set only inside this assembly; they default to empty and 0.
 */
namespace MusicXml.Domain
{
    public class Clef
    {
        internal Clef()
        {
            Line = 0;
            Sign = string.Empty;
        }

        public int Line { get; internal set; }

        public string Sign { get; internal set; }
    }
}
