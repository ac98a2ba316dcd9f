/*
 * Chooser for video lessons whose list hooks are empty, so it renders no activities itself.
 */
using System.Collections.Generic;
using Peldevio.Activity;
using Peldevio;

namespace Melnovel
{
	public class VideoActivityChooserController : ActivityChooserController
	{
		protected override void ResetActivities(IList<IActivity> activities)
		{
		}
		protected override void RenderActivities(IList<IActivity> activities)
		{
		}
	}
}
