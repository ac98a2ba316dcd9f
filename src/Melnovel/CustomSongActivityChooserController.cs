/*
 * Custom song chooser that keeps ActivityChooserController's behaviour but leaves activity reset
 * and rendering empty, so it draws no list itself.
 */
using System.Collections.Generic;
using Peldevio.Activity;
using Peldevio;

namespace Melnovel
{
    public class CustomSongActivityChooserController : ActivityChooserController
    {
        // INTERFACE METHODS

        protected override void ResetActivities(IList<IActivity> activities) {}

        protected override void RenderActivities(IList<IActivity> activities) { }
    }
}
