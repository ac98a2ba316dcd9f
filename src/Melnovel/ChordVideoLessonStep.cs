/*
 * A video lesson step carrying a chord list, which song steps use to find their lesson
 * dependencies.
 */
using System.Collections.Generic;
using Peldevio;

namespace Melnovel
{
    public class ChordVideoLessonStep : VideoLessonStep, IChordVideoLessonStep
    {
        public IList<string> Chords { get; set; }
    }
}
