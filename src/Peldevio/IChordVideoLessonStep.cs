using System.Collections.Generic;

namespace Peldevio
{
    public interface IChordVideoLessonStep : IVideoLessonStep
    {
        IList<string> Chords { get; }
    }
}
