/*
 * Plays a video lesson. After appearing it opens the activity's video unless the activity is
 * locked, and when the player reports the video closed it records the watch duration and
 * dismisses. The onClosedVideo listener is added in WillAppear and removed in WillDisappear.
 */
using System.Xml.Schema;
using Melnovel.Implementation;
using Peldevio;
using Peldevio.Activity;
using Peldevio.Utility;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using GameObject = UnityEngine.GameObject;
using Object = UnityEngine.Object;

namespace Melnovel
{
	using Utility = Peldevio.Utility;
	public class VideoActivityPerformerController : ActivityPerformerController
	{
		[SerializeField]
		MelnovelVideoPlayer player;
		[SerializeField]
		GameObject performerOverlayContainer;
		public override void WillAppear()
		{
			base.WillAppear();
			player.onClosedVideo.AddListener(OnVideoClosed);
			InstructionsPanel.BodyText.text = "Video lessons show you how to practice and complete the exercises.";
			ResultPanel.PreviousAssessmentText.gameObject.SetActive(false);
			// Appear, Perform and Dismiss are called by name through Invoke, so renaming them
			// breaks those calls without a compile error.
			Invoke("Appear", 0);
		}

		void Appear()
		{
			// The overlay is shown only while the activity is locked.
			performerOverlayContainer.SetActive(!Unlocked);
		}
		public override void DidAppear()
		{
			base.DidAppear();
			// Perform runs 0.35 seconds after appearing and returns at once if the activity is
			// still locked.
			Invoke("Perform", 0.35f);
		}
		public override void WillDisappear()
		{
			base.WillDisappear();
			player.onClosedVideo.RemoveListener(OnVideoClosed);
		}
		public override void Perform()
		{
			if (!Unlocked)
				return;
			base.Perform();
			player.OpenMelnovelVideo((Activity as VideoActivity).Id);
		}
		protected override void OnAssessmentSelected(int assessment)
		{
			Log.Message("Activity " + Activity.Title + " completed with assessment of " + assessment + " and duration " + PerformanceDuration + " seconds.");
			(Activity as VideoActivity).Result = new DurationActivityResult { Timestamp = TimestampForPresent(), Duration = PerformanceDuration };
			Dismiss();
		}
		void OnVideoClosed()
		{
			FinishPerformance();
			Log.Message("Activity " + Activity.Title + " completed with duration " + PerformanceDuration + " seconds");
			(Activity as VideoActivity).Result = new DurationActivityResult { Timestamp = TimestampForPresent(), Duration = PerformanceDuration };
			Invoke("Dismiss", 0.5f);
		}

	}
}
