/*
 * Root of the parsed music, holding title, identification and parts. Parts starts as an empty
 * list, while Identification and Tuning stay null unless assigned.
 */
using System.Collections.Generic;

namespace MusicXml.Domain
{
    public class Score
    {
        internal Score()
        {
            Parts = new List<Part>();
            MovementTitle = string.Empty;
        }

        public string MovementTitle { get; internal set; }

        public Identification Identification { get; internal set; }

        public List<Part> Parts { get; internal set; }

        public int[] Tuning { get; internal set; }
    }
}
