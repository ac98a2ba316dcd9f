using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// PreviewSongPlayerPolicy limits playback of a song to a short preview,
/// fading it out and notifying listeners before the preview ends.
/// </summary>
public class PreviewSongPlayerPolicy : SongPlayerPolicy
{
    /// <summary>
    /// Duration to apply fade effect. In seconds.
    /// </summary>
    private const float FadeOutDuration = 10f;

    /// <summary>
    /// Time before fade to trigger end of song popup.
    /// </summary>
    private const float EndPopupDuration = 6f;

    /// <summary>
    /// Time that a preview song plays. In seconds.
    /// </summary>
    private const float PreviewTime = 29f;

    /// <summary>
    /// onFadeOut is invoked when the song is about to reach its end, in
    /// order to give warning to listeners. This allows listeners to
    /// prepare for any actions they must take at the end of a song, such
    /// as play animations or present popups.
    /// </summary>
    public UnityEventWithFloat onFadeOut;

    /// <summary>
    /// previewTimeLabel is a UI Text element which may be used to show the
    /// preview progress.
    /// </summary>
    public Text previewTimeLabel;

    /// <summary>
    /// playerGestures is the PlayerGestures instance for disabling seek.
    /// </summary>
    public PlayerGestures playerGestures;

    /// <summary>
    /// This is used to guard duplicate onFadeOut invocations.
    /// </summary>
    private bool hasNotifiedFading = false;

    /// <summary>
    /// Calculates the end time for song given a controller.
    /// </summary>
    /// <param name="controller">Controller.</param>
    /// <returns></returns>
    public override float EndTime(SongPlayerController controller)
    {
        return controller.Song != null ?
            Mathf.Min(controller.Song.songLength, PreviewTime + EndPopupDuration) : 0f;
    }

    /// <summary>
    /// Raises the start event. Sets up the object by adding a callback to
    /// the onStopSong event to reset this.hasNotifiedFading to false so that
    /// another fade out can be observed from scratch, with its event being
    /// fired again.
    /// </summary>
    private void Start()
    {
        onStopSong.AddListener(() => { hasNotifiedFading = false; });
    }

    /// <summary>
    /// Begin the specified controller. Sets SeekEnabled to false on
    /// playerGestures.
    /// </summary>
    /// <param name="controller">Controller.</param>
    public override void Begin(SongPlayerController controller)
    {
        base.Begin(controller);

        if (playerGestures != null)
        {
            playerGestures.IsSeekEnabled = false;
        }
    }

    /// <summary>
    /// End the specified controller. Sets SeekEnabled to true on
    /// playerGestures.
    /// </summary>
    /// <param name="controller">Controller.</param>
    public override void End(SongPlayerController controller)
    {
        base.End(controller);

        if (playerGestures != null)
        {
            playerGestures.IsSeekEnabled = true;
        }
    }

    /// <summary>
    /// Enter the specified controller.
    /// </summary>
    /// <param name="controller">Controller.</param>
    public override void Enter(SongPlayerController controller)
    {
        base.Enter (controller);
    }

    /// <summary>
    /// Exit the specified controller.
    /// </summary>
    /// <param name="controller">Controller.</param>
    public override void Exit(SongPlayerController controller)
    {
        base.Exit(controller);
    }

    /// <summary>
    /// Handle execution of a single frame update, invoking the onFadeOut
    /// event.
    /// </summary>
    /// <param name="controller">Controller.</param>
    public override void Execute(SongPlayerController controller)
    {
        if (PlayerProfile.isPremium || controller.Song.isFree)
        {
            onPolicyInvalidated.Invoke();
        }
        
        // trigger fade out if song reaches fade threshold.
        if (AudioSession.GetSongPosInSecs() > EndTime(controller) - FadeOutDuration &&
            !AudioSession.IsPaused() && !AudioSession.IsFading)
        {
            AudioSession.FadeOut(Mathf.Max(0, EndTime(controller) - AudioSession.GetSongPosInSecs()));
        }

        // Give warning to other behaviors. Note that we have another field,
        // hasNotifiedFading to ensure that this event is only fired once.
        if (AudioSession.GetSongPosInSecs() > EndTime(controller) - EndPopupDuration &&
            !AudioSession.IsPaused() && !hasNotifiedFading)
        {
            hasNotifiedFading = true;
            onFadeOut.Invoke(Mathf.Max(0, EndTime(controller) - AudioSession.GetSongPosInSecs()));
        }

        // Show the preview progress if a label is set up.
        if (previewTimeLabel != null)
        {
            previewTimeLabel.text =
                "PREVIEW " +
                SecondsToString(Mathf.Min(PreviewTime, AudioSession.GetSongPosInSecs())) +
                "/0:" + PreviewTime;
        }

        base.Execute(controller);
    }
}
