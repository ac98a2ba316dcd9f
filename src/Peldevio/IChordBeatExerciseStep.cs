namespace Peldevio
{
    public interface IChordBeatExerciseStep : IChordChangeExerciseStep
    {
    }
}
