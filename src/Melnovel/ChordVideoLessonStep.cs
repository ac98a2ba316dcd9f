using System.Collections.Generic;

namespace Melnovel
{
    public class ChordVideoLessonStep : VideoLessonStep, IChordVideoLessonStep
    {
        public IList<string> Chords { get; set; }
    }
}
