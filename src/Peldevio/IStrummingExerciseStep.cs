namespace Peldevio
{
    public interface IStrummingExerciseStep : IProgressSchemeStep
    {
        string Strum { get; }
    }
}
