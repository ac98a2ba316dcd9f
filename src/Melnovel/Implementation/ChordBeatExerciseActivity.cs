/*
 * Chord-change exercise activity marked with the chord beat interface; adds nothing else.
 */
using Peldevio.Activity;
using Peldevio;

namespace Melnovel.Implementation
{
    public class ChordBeatExerciseActivity : ChordChangeExerciseActivity, IChordBeatExerciseActivity
    {
    }
}
