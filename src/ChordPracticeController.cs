/*
 * Holds the chord-practice settings and works out whether the chord video and the tutorial should
 * be shown, from the enable flags and the current chord level read from GuitarDiaryManager. Awake
 * subscribes to level changes and sends the starting visibility through the two bool events.
 * OnDestroy removes that subscription, so the two calls must stay paired. Playing the video and
 * opening the tutorial are separate calls that depend on the same state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChordPracticeController : MonoBehaviour
{
	[SerializeField]
	private InAppBrowser inAppBrowser;

	public UnityEngine.Events.UnityEvent onPlayChordVideo;
	public UnityEngine.Events.UnityEventWithBool onShouldDisplayChordVideoChanged;
	public UnityEngine.Events.UnityEventWithBool onShouldDisplayChordTutorialChanged;

	private string currentChord;
	[SerializeField]
	private bool enableChordVideo = true;
	[SerializeField]
	private bool enableChordTutorial = true;

	private List<string> chords = new List<string>();

	public bool EnableChordVideoAutoPlay { get; set; }

	public bool EnableChordVideos {
		get { return enableChordVideo; }
		set { enableChordVideo = value; }
	}

	public bool EnableChordTutorial {
		get { return enableChordTutorial; }
		set { enableChordTutorial = value; }
	}

	/// <summary>
	/// The video is shown at every level except Advanced, while the tutorial below is shown only at
	/// Hard.
	/// </summary>
	public bool ShouldDisplayChordVideo {
		get {return EnableChordVideos && GuitarDiaryManager.Instance().GetCurrentChordLevel() != ChordLevel.Advanced; }
	}

	public bool ShouldDisplayChordTutorial {
		get { return EnableChordTutorial && GuitarDiaryManager.Instance().GetCurrentChordLevel() == ChordLevel.Hard; }
	}

	public IList<string> Chords {
		get { return chords.AsReadOnly(); }
		set { chords = new List<string>(value); }
	}

	public string CurrentChord {
		get { return currentChord; }
		set {
			if (currentChord != null) {
			}
			currentChord = value;
			if (currentChord != null) {
			}
		}
	}
	void Awake()
	{
		GuitarDiaryManager.Instance ().onChordLevelChanged += OnChordLevelChanged;
			
		onShouldDisplayChordVideoChanged.Invoke (ShouldDisplayChordVideo);
		onShouldDisplayChordTutorialChanged.Invoke (ShouldDisplayChordTutorial);
	}

	void OnDestroy()
	{
		GuitarDiaryManager.Instance ().onChordLevelChanged -= OnChordLevelChanged;
	}

	private void OnChordLevelChanged(ChordLevel level)
	{
		// When a flag is off, no event fires on a level change, so listeners keep the last value
		// they received.
		if (EnableChordVideos)
			onShouldDisplayChordVideoChanged.Invoke (level != ChordLevel.Advanced);
		if (EnableChordTutorial)
			onShouldDisplayChordTutorialChanged.Invoke (level == ChordLevel.Hard);
	}

	public void PlayChordVideo()
	{
		if (ShouldDisplayChordVideo)
			onPlayChordVideo.Invoke ();
	}

	public void PresentTutorialVideo()
	{
		// Opens the tutorial URL for CurrentChord in the in-app browser and logs an analytics
		// event tagged with that chord, so CurrentChord must be set first.
		this.inAppBrowser.OpenUrl (ChordMediaManager.TutorialVideoUrlForChord(this.CurrentChord), String.Empty);

		MellevelAnalytics.Instance ().FlurryLogEvent ("WatchedTutorChordVideo", new Dictionary<string, string>
		{
			{"chord", this.CurrentChord}
		});
	}
}
