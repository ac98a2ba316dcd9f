/*
 * Builds a selectable entry for each switch count and reports the chosen count to the one-minute
 * exercise.
 */
using UnityEngine;
using UnityEngine.UI;

public class OneMinuteResultSelectionList : MonoBehaviour {

	public OneMinuteExercise oneMinuteExcercise;
	public GameObject oneMinuteResultPrefab;
	public Transform contentRoot;
	public int maxSwitches = 50;
	// Use this for initialization
	void Start () {
		BuildSelections ();
	}

	void BuildSelections() {
		// The range includes both ends, so the default 50 creates 51 entries, 0 through 50.
		for (int i=0; i < maxSwitches+1; i++) {
			GameObject selection = GameObject.Instantiate(oneMinuteResultPrefab);
			selection.transform.SetParent(contentRoot,false);
			selection.GetComponent<Text>().text = i.ToString();
			selection.GetComponent<OneMinuteChoice>().value = i;
			selection.GetComponent<OneMinuteChoice>().onChoiceSelected += SelectedChoice;
		}
	}

	public void SelectedChoice(int value) {
		oneMinuteExcercise.ReportResult (value);
	}
}
