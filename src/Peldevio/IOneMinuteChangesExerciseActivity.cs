namespace Peldevio
{
    public interface IOneMinuteChangesExerciseActivity : IChordChangeExerciseActivity
    {
    }
}
