/*
 * Chord change exercise activity that adds only the IOneMinuteChangesExerciseActivity interface.
 */
using Peldevio.Activity;

namespace Melnovel.Implementation
{
	public class OneMinuteChangesExerciseActivity : ChordChangeExerciseActivity, Peldevio.IOneMinuteChangesExerciseActivity
	{
		public OneMinuteChangesExerciseActivity()
		{
		}
	}
}
