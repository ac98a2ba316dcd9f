using System.Collections.Generic;

namespace Peldevio
{
    public interface ISongPlayExerciseStep : IProgressSchemeStep
    {
        IList<string> RequirementChords { get; }
        IList<string> OptionalChords { get; }
        IList<string> Categories { get; }
    }
}
