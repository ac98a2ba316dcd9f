using Peldevio.Activity;

namespace Melnovel.Implementation
{
	public class OneMinuteChangesExerciseActivity : ChordChangeExerciseActivity, Peldevio.Activity.IOneMinuteChangesExerciseActivity
	{
		public OneMinuteChangesExerciseActivity()
		{
		}
	}
}
