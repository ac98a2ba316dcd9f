/*
 * A song-player policy for finger-picking practice. Entering switches the practice controller into
 * finger-picking mode before base playback starts. Leaving reports pluckId through
 * onFinishedFingerPicking, and a yes/no overlay can record the pattern as practised.
 */
using UnityEngine.Events;
using DG.Tweening;

public class FingerPickingSongPlayerPolicy: SongPlayerPolicy {
	/// <summary>
	/// GoBack calls Invoke on this field directly, so it must be assigned.
	/// </summary>
	public UnityEventWithString onFinishedFingerPicking;

	/// <summary>
	/// Pattern id set by the caller and forwarded unchanged to the event and to
	/// CompletedPickingPractice.
	/// </summary>
	public string pluckId {
		get;
		set;
	}

	/// <summary>
	/// Returns the same constant 100 for any controller.
	/// </summary>
	public override float EndTime(SongPlayerController controller) {
		// Not sure what this is used for set super high as default
		return 100f;
	}

	public override void Begin(SongPlayerController controller) {
		base.Begin(controller);
	}

	public override void End(SongPlayerController controller) {
		base.End(controller);
	}

	public override void Enter(SongPlayerController controller) {
		// Runs before base.Enter, so the practice controller is in finger-picking mode when
		// playback begins.
		controller.practiceController.PracticeFingerPicking();
        // start the playback mechanism.
        base.Enter(controller);
	}

	public override void Exit(SongPlayerController controller) {
		base.Exit(controller);
	}

	public override void Execute(SongPlayerController controller) {
		base.Execute(controller);
	}

	public override void GoBack(SongPlayerController controller) {
		// Listeners run before the base GoBack logic.
		onFinishedFingerPicking.Invoke(pluckId);
		base.GoBack(controller);
	}

	public void AskIfLearned()
	{
		OverlayController.Instance.ShowOverlay(
			OverlayType.Standard,
			// title
			"fingerpicking_pattern_popup",
			string.Empty,
			// message
			"Are you comfortable with playing pentatonic solos in this key now?",
			string.Empty,
			// buttonText
			"yes",
			"no",
			// darkenBackground
			false,
			// cover
			null,
			// coverColor
			null,
			// onCloseCallback
			null,
			() => {
                // Only the yes answer records the pattern as practised; the no callback only
                // dismisses the overlay.
                MelnovelLessonManager.Instance().CompletedPickingPractice(pluckId);
				OverlayController.Instance.Dismiss();
			},
			() => {
				OverlayController.Instance.Dismiss();
			}
		);
	}
}
