/*
 * Chooser for finger-picking exercises whose reset and render overrides both return at once, so
 * neither step does any work of its own here.
 */
using System.Collections.Generic;
using Peldevio.Activity;
using Peldevio;

namespace Melnovel
{
    public class FingerPickingExerciseActivityChooserController : ActivityChooserController
    {
        public FingerPickingExerciseActivityChooserController()
        {
        }

        protected override void ResetActivities(IList<IActivity> activities)
        {
            return;
        }

        protected override void RenderActivities(IList<IActivity> activities)
        {
            return;
        }
    }
}
