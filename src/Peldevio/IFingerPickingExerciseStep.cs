namespace Peldevio
{
    public interface IFingerPickingExerciseStep : IProgressSchemeStep
    {
        string Pluck { get; }
    }
}
