namespace Peldevio
{
    public interface IOneMinuteChangesExerciseStep : IChordChangeExerciseStep
    {
    }
}
