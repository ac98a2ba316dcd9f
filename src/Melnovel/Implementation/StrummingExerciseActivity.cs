/*
 * Strumming exercise activity holding a Strum; StrummingExerciseActivityPool fills it and the
 * title from StrumCollection, and results are boolean.
 */
using Peldevio.Activity;

namespace Melnovel.Implementation
{
	public class StrummingExerciseActivity : BasicActivity<BooleanActivityResult>, Peldevio.IStrummingExerciseActivity
	{
		public StrummingExerciseActivity()
		{
		}

        public Strum Strum { get; set; }

        public override string ToString()
        {
            return string.Format("[StrummingExerciseActivity: Strum={0}, Title='{1}', Description='{2}', Key='{3}']", Strum, Title, Description, Key);
        }
    }
}
