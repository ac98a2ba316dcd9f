namespace Peldevio
{
    public interface ICapoExerciseStep : IProgressSchemeStep
    {
    }
}
