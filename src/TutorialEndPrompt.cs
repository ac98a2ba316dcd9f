/*
 * Sets the end-of-tutorial message by A/B test group. Group A names the trial length from
 * AppSettings, and group B sees the message only while trial song plays remain above zero. Any
 * other case hides the prompt.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialEndPrompt : MonoBehaviour {

	public Text messageText;
	// Use this for initialization
	void Start () {
		if(ABTestUtils.Instance.CurrentTestGroup == ABTestUtils.TestGroup.A) {
			messageText.text = "You got " + AppSettings.Instance().freeTrialDays + " days of FULL ACCESS trial for Four Chords. You can replay the tutorial from the settings menu.";
		} else if(ABTestUtils.Instance.CurrentTestGroup == ABTestUtils.TestGroup.B && AccessManager.TrialSongPlays > 0) {
			messageText.text = "You got 15 free full song plays for Four Chords. You can replay the tutorial from the settings menu.";
		}  else {
			gameObject.SetActive(false);
			return;
		}
	}
}
