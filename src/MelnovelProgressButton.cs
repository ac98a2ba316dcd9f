/*
 * On state entry, enables the attached Button and clicks it programmatically once the highest open
 * stage reaches requiredMinimumStage; otherwise it leaves the button unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class MelnovelProgressButton : StateBehaviour {

	public int requiredMinimumStage;

	private Button button;

	private Button AttachedButton {
		get {
			if (this.button == null) {
				this.button = this.GetComponent<Button> ();
			}
			return this.button;
		}
	}

	public override void Enter() {
		base.Enter ();
		if (MelnovelLessonManager.Instance().HighestOpenStage() >= requiredMinimumStage) {
			AttachedButton.interactable = true;
			AttachedButton.onClick.Invoke();
		}
	}
}
