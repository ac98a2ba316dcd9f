namespace Peldevio
{
    public interface IChordBeatExerciseActivity : IChordChangeExerciseActivity
    {
    }
}
