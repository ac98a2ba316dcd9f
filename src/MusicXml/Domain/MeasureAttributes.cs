/*
 * Divisions, key, time and clef for a measure; Divisions starts at 0 and the rest stay null until
 * assigned.
 */
namespace MusicXml.Domain
{
    public class MeasureAttributes
    {
        internal MeasureAttributes()
        {
            Divisions = 0;
        }

        public int Divisions { get; internal set; }

        public Key Key { get; internal set; }

        public Time Time { get; internal set; }

        public Clef Clef { get; internal set; }
    }
}
