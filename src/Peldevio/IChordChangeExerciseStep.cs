using System.Collections.Generic;

namespace Peldevio
{
    public interface IChordChangeExerciseStep : IProgressSchemeStep
    {
        IList<string> RequirementChords { get; }
        IList<string> OptionalChords { get; }
    }
}
