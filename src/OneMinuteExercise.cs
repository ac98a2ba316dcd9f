using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class OneMinuteExercise : MonoBehaviour {

	[System.Serializable]
	public class OneMinuteExcerciseDone : UnityEvent<int, string, string, string> {
	}

	[System.Serializable]
	public class OneMinuteExcerciseDoneFirstTime : UnityEvent<int, string, string, string> {
	}

	public OneMinuteExcerciseDone oneMinuteExerciseDone;
	public OneMinuteExcerciseDoneFirstTime oneMinuteExerciseDoneFirstTime;


	public Image firstChordImage;
	public Image firstChordMap;

	public Image secondChordImage;
	public Image secondChordMap;

	public Text headerText;

	public GameObject exercise;
	public GameObject result;

	//Need the chords that the user did the one minute exercise for so that we can report them with the result
	private string currentChallengeFirstChord;
	private string currentChallengeSecondChord;

	private void OnEnable () {
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	private void OnDisable () {
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}

	public void OpenOneMinuteExercise(string firstChord, string secondChord) {
		result.SetActive (false);
		exercise.SetActive (true);
		currentChallengeFirstChord = firstChord;
		currentChallengeSecondChord = secondChord;
		gameObject.SetActive (true);
		firstChordImage.sprite = ChordMediaManager.ChordSymbolForChord (firstChord);
		firstChordMap.sprite = ChordMediaManager.ChordMapForChord (firstChord);

		secondChordImage.sprite = ChordMediaManager.ChordSymbolForChord (secondChord);
		secondChordMap.sprite = ChordMediaManager.ChordMapForChord (secondChord);
		headerText.text = "CHORD SWITCH CHALLENGE \n" + firstChord +" & " + secondChord;
	}

	public void ReportResult(int switches) {
		var analyticsService = MellevelAnalytics.Instance ();
		analyticsService.MixpanelLogEvent ("One Minute Change Completed", new System.Collections.Generic.Dictionary<string, object> () {
			{ "switches", switches },
		});
		//if PROFILELOG is not existing, it means the user has not yet completed this minute exercise, therefore it will take the newExercise Event
		//else case if tthat value exists, it means the user has done this challenge before, we won't take that into account then
		if (!PlayerPrefs.HasKey("PROFILELOG")) {
			oneMinuteExerciseDoneFirstTime.Invoke(switches, currentChallengeFirstChord, currentChallengeSecondChord, "OMC");
			PlayerPrefs.SetInt ("PROFILELOG", 1);
		} else {
			oneMinuteExerciseDone.Invoke(switches, currentChallengeFirstChord, currentChallengeSecondChord, "OMC");
		}

		result.SetActive (false);
		exercise.SetActive (true);
		gameObject.SetActive (false);
	}
}
