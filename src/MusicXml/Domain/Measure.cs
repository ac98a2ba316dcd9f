/*
 * One measure: its ordered elements, attributes, width, tempo and strum. Width starts at -1 and
 * Tempo at 100 until a reader sets them, and Attributes stays null unless assigned.
 */
using System.Collections.Generic;

namespace MusicXml.Domain
{
    public class Measure
    {
        internal Measure()
        {
            Width = -1;
            Tempo = 100;
            MeasureElements = new List<MeasureElement>();
        }

        public decimal Width { get; internal set; }

        public int Tempo { get; internal set; }

        public string Strum { get; internal set; }

        public List<MeasureElement> MeasureElements { get; internal set; }

        public MeasureAttributes Attributes { get; internal set; }
    }
}
