/*
 * A chord symbol with its root, kind, display name and an optional fretboard diagram of string,
 * fret and fingering per note. The constructor creates Frame, so it is never null even when no
 * diagram was read, and its Notes list starts empty.
 */
using System.Collections.Generic;

namespace MusicXml.Domain
{
    public class Harmony
    {
        public Harmony()
        {
            Frame = new ChordFrame();
        }

        public ChordFrame Frame { get; internal set; }

        public string Root { get; internal set; }

        public string Kind { get; internal set; }

        public string Name { get; internal set; }

        public Holder<int> Offset { get; internal set; }

        /// <summary>
        /// Joins Root and Name, e.g. Root "A" and Name "m7" give "Am7"; a null part counts as
        /// empty.
        /// </summary>
        public string Chord { get { return Root + Name; } }

        public class ChordFrame
        {
            public ChordFrame()
            {
                Notes = new List<Note>();
            }

            public int StringCount { get; internal set; }

            public int FretCount { get; internal set; }

            public List<Note> Notes { get; internal set; }

            public class Note
            {
                public int String { get; internal set; }

                public int Fret { get; internal set; }

                public int Fingering { get; internal set; }
            }
        }

        public override string ToString()
        {
            // Shows Root and Kind, then the combined symbol in parentheses, e.g. "A minor-seventh
            // (Am7)".
            return $"{Root} {Kind} ({Root}{Name})";
        }
    }
}
