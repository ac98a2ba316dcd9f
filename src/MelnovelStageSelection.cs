/*
 * Highlights the navigation button that matches the stage at the lesson manager's current scroll
 * position, and rechecks this every frame.
 */
using UnityEngine;
using System.Collections.Generic;


public class MelnovelStageSelection : MonoBehaviour {

	[SerializeField]
	private List<NaviButton> naviButtonArray;
	private MelnovelLessonManager lessonManager;
	private NaviButtonToggleGroup naviToggleGroup;

	// Use this for initialization
	void Start () {
		lessonManager = (MelnovelLessonManager)GameObject.FindObjectOfType(typeof(MelnovelLessonManager));
		naviToggleGroup = GetComponent<NaviButtonToggleGroup>();
		
		for(int i =0; i < naviButtonArray.Count; i++) {
			naviToggleGroup.RegisterNaviButton(naviButtonArray[i]);
		}
		
		if(naviButtonArray.Count > 0) {
			naviToggleGroup.NotifyNaviButtonOn(naviButtonArray[0]);
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Stages count from 1 and are clamped to the buttons: with 5 buttons, stage 3 picks index
		// 2, stage 0 picks index 0 and stage 9 picks index 4.
		var index = Mathf.Clamp(lessonManager.NormalizedPositionToStage() - 1, 0, naviButtonArray.Count - 1);
		if (this.naviButtonArray.Count > 0) {
			naviToggleGroup.NotifyNaviButtonOn(naviButtonArray[index]);
		}
	}
}
