using System.Collections.Generic;

namespace Elnelix
{
    public interface ISongPlayActivity : IActivity
    {
        string Genre { get; }
        IList<string> Chords { get; }

        void PracticeChord(string chord);
    }
}
