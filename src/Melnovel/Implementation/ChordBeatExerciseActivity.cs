using Peldevio.Activity;

namespace Melnovel.Implementation
{
    public class ChordBeatExerciseActivity : ChordChangeExerciseActivity, IChordBeatExerciseActivity
    {
    }
}
