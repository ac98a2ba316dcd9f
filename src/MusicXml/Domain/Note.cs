/*
 * One note or rest of a measure: duration in the measure's divisions, pitch, first lyric, tie state
 * and the id of the part's instrument that plays it. Lyric is always there, its text empty when the
 * note has none.
 */
namespace MusicXml.Domain
{
    public class Note
    {
        public enum TieType
        {
            None,
            Start,
            Continue,
            Stop
        }

        internal Note()
        {
            Lyric = new Lyric();
            Instrument = string.Empty;
        }

        public int Duration { get; internal set; }

        public bool IsRest { get; internal set; }

        /// <summary>
        /// True for a note sounding together with the note before it (a MusicXML chord tone).
        /// </summary>
        public bool IsChordTone { get; internal set; }

        public Pitch Pitch { get; internal set; }

        public Lyric Lyric { get; internal set; }

        /// <summary>
        /// Continue for a note both ending one tie and starting the next.
        /// </summary>
        public TieType Tie { get; internal set; }

        public string Instrument { get; internal set; }
    }
}
