/*
 * Chooser for strumming exercises that overrides both list hooks with empty bodies, so it renders
 * no activities itself.
 */
using System.Collections.Generic;
using Peldevio.Activity;
using UnityEngine;
using Peldevio;

namespace Melnovel
{
	public class StrummingExerciseActivityChooserController : ActivityChooserController
	{
		protected override void ResetActivities(IList<IActivity> activities)
		{
		}
		protected override void RenderActivities(IList<IActivity> activities)
		{
		}
	}
}
