/*
 * Drives a native Android video view that plays the chord video on top of the UI, placed to match
 * a RectTransform. One static Java wrapper is created on first use and shared by every instance.
 * Enter turns the display rect into screen fractions. Play sets the state to Starting and shows
 * the view after a short delay. Update polls the native player and returns to Idle when playback
 * stops, and Exit or HideVideo cancel the pending start and remove the view.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ChordVideoDisplay : StateBehaviour
{
	private enum VideoPlayerState
	{
		Idle,
		Starting,
		Playing,
	}

	public UnityEngine.Events.UnityEvent OnPlay;

	/// <summary>
	/// Static, so all instances talk to the same Java-side player; ensureWeHaveTheWrapper creates
	/// it on first use.
	/// </summary>
	public static AndroidJavaObject playerWrapper = null;

	public RawImage chordRawImage;
	public AudioSource chordAudioSource;

	[SerializeField]
	private RectTransform screenRect;
	[SerializeField]
	private RectTransform videoDisplayRect;
	[SerializeField]
	private Text chordLabel;
	[SerializeField]
	private Image chordStillImage;

	private VideoPlayerState videoPlayerState;
	private string currentChord;
	private Coroutine playCoroutine;

	private float videoPlaybackBeginTime;
	private Vector2 videoRelPos = new Vector2();
	private Vector2 videoRelSize = new Vector2();

	public static void ensureWeHaveTheWrapper() {
		if (playerWrapper == null) {
			var unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			playerWrapper = new AndroidJavaObject ("net.mellevel.video.VideoPlayer", unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"));
		}
	}

	/// <summary>
	/// The two bool parameters are not passed on to the Java call; only the path and the four
	/// fractional rect values are.
	/// </summary>
	public static void showVideoAtLocation(string videoPath, float x, float y, float w, float h, bool dummy0, bool dummy1)
	{
		ensureWeHaveTheWrapper ();

		if (playerWrapper != null) {
			Debug.Log ("Showing video view.");
			playerWrapper.Call ("showVideoAtLocation", videoPath, x, y, w, h);
		}
	}

	public static bool videoIsPlaying()
	{
		ensureWeHaveTheWrapper ();

		if (playerWrapper != null) {
			return playerWrapper.Call<bool>("isVideoPlaying");
		}

		return false;
	}

	public static void removeAnyVideoPlayerView()
	{
		ensureWeHaveTheWrapper ();

		if (playerWrapper != null) {
			Debug.Log ("Removing video view.");
			playerWrapper.Call ("removeView");
		}
	}

	protected override void Update()
	{
		base.Update ();

		if (videoPlayerState == VideoPlayerState.Playing) {
			bool isVideoPlaying = videoIsPlaying ();

			// The end of playback is found by polling every frame while Playing, not by a callback
			// from the Java side.
			if (isVideoPlaying == false) {
				videoPlayerState = VideoPlayerState.Idle;

				// If we've been watching the video for at least 5 seconds.
				if (videoPlaybackBeginTime < Time.time - 5) {
					Peldevio.Usage.UsageEventDispatcher.TriggerUsageEvent("WatchedChordVideo");
				}
			}
		}
	}

	public string CurrentChord {
		get { return currentChord; }
		set {
			if (currentChord != null) {
			}
			currentChord = value;
			if (currentChord != null) {
				chordLabel.text = CurrentChord;

				ChordLevel chordLevel = GuitarDiaryManager.Instance ().GetCurrentChordLevel ();

				// The still is chosen for the chord at the current chord level; unused assets are
				// unloaded once the new sprite is assigned, which frees the previous still.
				ChordMediaManager.ChordStillForChord (CurrentChord, chordLevel, (Sprite sprite) => {
					chordStillImage.sprite = sprite;
					Resources.UnloadUnusedAssets ();
				});
			}
		}
	}

	public override void Enter ()
	{
		Vector3[] videoDisplayRectCorners=  new Vector3[4];
		Vector3[] screenRectCorners=  new Vector3[4];
		
		this.videoDisplayRect.GetWorldCorners (videoDisplayRectCorners);
		this.screenRect.GetWorldCorners (screenRectCorners);

		Vector3 videoOriginalCoordinates = RectTransformUtility.WorldToScreenPoint (null, videoDisplayRectCorners [0]);
		Vector3 videoSizeCoordinates     = RectTransformUtility.WorldToScreenPoint (null, videoDisplayRectCorners [2]);
		Vector3 origin = RectTransformUtility.WorldToScreenPoint (null, screenRectCorners [0]);
		Vector3 maximum = RectTransformUtility.WorldToScreenPoint (null, screenRectCorners [2]);
	
		// Position and size are fractions of the screen rect, where corner 0 is bottom-left and
		// corner 2 is top-right. For example, a screen of (0,0)-(1000,2000) and a video of
		// (100,500)-(900,1100) give a position of (0.1, 0.25) and a size of (0.8, 0.3).
		videoRelPos.x = Mathf.Abs ((videoOriginalCoordinates.x - origin.x) / (maximum.x - origin.x));
		videoRelPos.y = Mathf.Abs ((videoOriginalCoordinates.y - origin.y) / (maximum.y - origin.y));

		videoRelSize.x = Mathf.Abs ((videoSizeCoordinates.x - videoOriginalCoordinates.x) / (maximum.x - origin.x));
		videoRelSize.y = Mathf.Abs ((videoSizeCoordinates.y - videoOriginalCoordinates.y) / (maximum.y - origin.y));

		// Flips y to a top-left origin: with the example above, y becomes 1 - (0.25 + 0.3) = 0.45.
		videoRelPos.y = 1.0f - (videoRelPos.y + videoRelSize.y);
	}

	public override void Exit()
	{
		videoPlayerState = VideoPlayerState.Idle;
		if (playCoroutine != null) {
			this.StopCoroutine (playCoroutine);
			playCoroutine = null;
		}
		this.HideVideo ();
	}

	private IEnumerator PlayCoroutine() 
	{
		OnPlay.Invoke ();

		// If Exit or HideVideo runs during this half second, the state becomes Idle, the check
		// below fails and the view is never shown.
		yield return new WaitForSeconds (0.5f);

		if (videoPlayerState == VideoPlayerState.Starting) {
			if (this.CurrentChord != null) {
				
				string pathToVideo = ChordMediaManager.PathForChordVideoForCurrentLevelOfChord(this.CurrentChord);
			
				ChordVideoDisplay.showVideoAtLocation (pathToVideo, this.videoRelPos.x, this.videoRelPos.y, this.videoRelSize.x, this.videoRelSize.y, false, true);

				videoPlayerState = VideoPlayerState.Playing;
			}
		
			// Start time that Update compares against the 5-second threshold.
			this.videoPlaybackBeginTime = Time.time;

			// With no chord set, the view is not shown and the state goes back to Idle.
			if (videoPlayerState != VideoPlayerState.Playing) {
				videoPlayerState = VideoPlayerState.Idle;
			}
		} else {
			Debug.Log ("Will not start video in state: " + videoPlayerState + "\n");
		}
	}

	public void HideVideo()
	{
			ChordVideoDisplay.removeAnyVideoPlayerView ();
			videoPlayerState = VideoPlayerState.Idle;
	}

	public void Play()
	{
		// PlayCoroutine checks for Starting after its delay, and the coroutine is stored so that
		// Exit can stop it.
		videoPlayerState = VideoPlayerState.Starting;
		playCoroutine = this.StartCoroutine (PlayCoroutine ());
	}
}
