/*
 * A lyric's text and syllabic value; the constructor sets neither.
 */
namespace MusicXml.Domain
{
    public class Lyric
    {
        internal Lyric()
        {
        }

        public Syllabic Syllabic { get; internal set; }

        public string Text { get; internal set; }
    }
}
