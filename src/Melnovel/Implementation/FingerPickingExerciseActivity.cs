/*
 * Finger picking exercise activity that adds a Pluck string; results are boolean, and
 * FingerPickingExerciseActivityPool fills Pluck with the same value as Key.
 */
using Peldevio.Activity;

namespace Melnovel.Implementation
{
	public class FingerPickingExerciseActivity : BasicActivity<BooleanActivityResult>, Peldevio.IFingerPickingExerciseActivity
	{
		public FingerPickingExerciseActivity()
		{
		}

        public string Pluck { get; set; }

        public override string ToString()
        {
            return string.Format("[FingerPickingExerciseActivity: Pluck={0}, Title='{1}', Description='{2}', Key='{3}']", Pluck, Title, Description, Key);
        }
    }
}
