/*
 * Drives the song player screen by mirroring the audio session and handing song-specific behaviour
 * to a swappable SongPlayerPolicy. The session's start, stop, tempo and position callbacks update
 * the play and pause buttons, the tempo label, the playhead slider and a playlist countdown. Start
 * marks the controller as started, announces the current song and begins the policy. Enter and
 * Exit forward to the policy and hold the screen awake. Update skips all work, including the
 * policy's, while StrummingTab.StrummingPlaying is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.Events;

public class SongPlayerController : PlaybackBehaviour, IChordPolicy
{
	public GameObject playButton;
	public GameObject pauseButton;
	public Slider playheadSlider;
	public PracticeController practiceController;
	public GameObject popup;
	public BottomMenu bottomMenu;
	public Text songNameLabel;
	public Text tempoLabel;
	public AssessmentWidget assessmentWidget;
	public SongPlayerPolicy policy;
	public PlaylistSongChanger playlistSongChanger;

	public UnityEventWithFloat onSongPositionChanged;
	public UnityEventWithSong onSongChanged;

	// for keeping track of a song's playtime
	public bool trackPlaytime;
	public float requiredPlaytimeForTrigger;
	public UnityEvent onPlayTimePassed;

	private bool isStarted;
	private Song currentSong;

	// ========================================================================

	public bool ShouldResume { get; set; }

	public Song Song
	{
		get { return currentSong; }
		set
		{
			// The object casts force a reference comparison, so any overloaded equality on Song is
			// bypassed and assigning the same instance does nothing.
			if ((object)value != (object)currentSong)
			{
				currentSong = value;

				// Before Start the new song is only stored; Start announces it once through
				// OnSongChanged.
				if (isStarted)
					OnSongChanged(currentSong);
			}
		}
	}

	// ========================================================================

	protected override void Start()
	{
		base.Start();

		ShouldResume = false;

		// Set before OnSongChanged and policy.Begin so that later Song and SetPolicy calls notify
		// and switch policies immediately.
		isStarted = true;

		OnSongChanged(Song);

		policy.Begin(this);

		if (assessmentWidget != null)
		{
			// Assessments picked in the widget are saved for whatever song is current when the
			// value changes; nothing is saved while Song is null.
			assessmentWidget.onValueChanged.AddListener((int assessment) =>
			{
				if (Song != null && SelfAssessmentManager.Instance != null)
					SelfAssessmentManager.Instance.SelfAssessSong(Song, assessment);
			});
		}
	}

	public void SetPolicy(SongPlayerPolicy policy)
	{
		if (policy != this.policy)
		{
			// The old policy's End undoes its object activation before the new policy's Begin
			// runs; before Start only the field is swapped, and Start begins it.
			if (isStarted)
				this.policy.End(this);

			this.policy = policy;

			if (isStarted)
				this.policy.Begin(this);
		}
	}

	public void GoBack() 
	{
		policy.GoBack(this);
	}

	public bool IsEnabledChord(string chord)
	{
		return policy.IsEnabledChord(chord);
	}

	public void SetPlayheadPosition(float position)
	{
		// Scales position by the ratio of the policy's end time to the full song length, e.g. 30
		// with EndTime 60 and songLength 120 gives 15. Song must be set.
		float offset = position * policy.EndTime(this) / Song.songLength;
		onSongPositionChanged.Invoke(offset);

		UpdatePlayheadPosition();
	}

	// ========================================================================

	public override void Enter()
	{
		base.Enter();

		if (playButton != null)
		{
			// The play button shows only while paused and the pause button only while playing.
			playButton.SetActive(AudioSession.IsPaused());
		}

		if (pauseButton != null)
		{
			pauseButton.SetActive(!AudioSession.IsPaused());
		}

		policy.Enter(this);

		UpdateTempoDisplay(AudioSession.GetBPM());
		UpdatePlayheadPosition();

		ShouldResume = false;

		if (practiceController != null)
			practiceController.PopulateChords();

		// Keeps the device awake while this screen is shown; Exit restores the system setting.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	public override void Exit()
	{
		base.Exit();

		policy.Exit(this);

		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}

	// ========================================================================

	protected override void Update()
	{
		if (StrummingTab.StrummingPlaying) return;

		base.Update();

		// While paused the playhead is not refreshed here; seeks arrive through OnSongPosition
		// instead.
		if (!AudioSession.IsPaused())
			UpdatePlayheadPosition();

		policy.Execute(this);
	}

	// ========================================================================

	protected void OnSongChanged(Song song)
	{
		if (songNameLabel != null)
			songNameLabel.text = song != null ? song.title : string.Empty;

		// The stored assessment is looked up by songIdInList.
		if (song != null && assessmentWidget != null && SelfAssessmentManager.Instance != null)
			assessmentWidget.Value = SelfAssessmentManager.Instance.GetAssessmentForSong(song.songIdInList);

		onSongChanged.Invoke(song);
	}

	protected override void OnSongStart()
	{
		// Start is ignored while strumming plays, but OnSongStop has no such guard.
		if (StrummingTab.StrummingPlaying) return;

		if (playButton != null)
			playButton.SetActive(false);

		if (pauseButton != null)
		    pauseButton.SetActive(true);

		if (bottomMenu != null)
			bottomMenu.SetNavigationWhenPlaying();
	}

	protected override void OnSongStop()
	{
		if (playButton != null)
			playButton.SetActive(true);

		if (pauseButton != null)
		    pauseButton.SetActive(false);

		if (bottomMenu != null)
			bottomMenu.SetNavigationWhenPaused();
	}

	protected override void OnSongTempo(float tempo)
	{
		UpdateTempoDisplay(tempo);
	}

	protected override void OnSongPosition(float position)
	{
		UpdatePlayheadPosition();
	}

	// ========================================================================

	private void UpdateTempoDisplay(float tempo)
	{
		if (tempoLabel != null)
			tempoLabel.text = "BPM\n" + Mathf.Floor(tempo + 0.001f);
	}

	private void UpdatePlayheadPosition()
	{
		if (playheadSlider != null)
		{
			// The slider shows progress toward the policy's end time, not the full song length.
			float p = AudioSession.GetSongPosInSecs() / policy.EndTime(this);

			// The value is clamped to at least 0.00101, so the slider never sits at exactly zero.
			playheadSlider.Set(Mathf.Max(0.00101f, p), false);
		}

		if (playlistSongChanger != null && playlistSongChanger.IsEnabled)
			playlistSongChanger.SetTimeLeft(policy.EndTime(this) - AudioSession.GetSongPosInSecs());

	}

}
