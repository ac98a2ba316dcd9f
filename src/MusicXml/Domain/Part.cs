/*
 * One part of a score, with its id, name, instruments and measures in order. Both lists are
 * created empty in the constructor, so they are never null unless replaced within this assembly.
 */
using System.Collections.Generic;

namespace MusicXml.Domain
{
    public class Part
    {
        internal Part()
        {
            Id = string.Empty;
            Name = string.Empty;
            Instruments = new List<Instrument>();
            Measures = new List<Measure>();
        }

        public string Id { get; internal set; }

        public string Name { get; internal set; }

        public List<Instrument> Instruments { get; internal set; }

        public List<Measure> Measures { get; internal set; }
    }
}
