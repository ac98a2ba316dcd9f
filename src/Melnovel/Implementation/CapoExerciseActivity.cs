/*
 * Capo exercise activity that records a pass/fail BooleanActivityResult, with a fixed title and a
 * ToString that lists title, description and key.
 */
using Peldevio.Activity;
using Peldevio;

namespace Melnovel.Implementation
{
    public class CapoExerciseActivity : BasicActivity<BooleanActivityResult>, ICapoExerciseActivity
    {
        #region overrides

        public override string Title
        {
            get
            {
                return "Capo Exercise";
            }
        }

        public override string ToString()
        {
            return string.Format("[CapoExerciseActivity: Title='{0}', Description='{1}', Key='{2}']", Title, Description, Key);
        }

        #endregion
    }
}
