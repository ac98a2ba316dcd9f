/*
 * Renders one lesson as a list row and reports clicks on it. UpdateLessonElement fills the title,
 * background tint and icon, styles the row for the lesson's state, and replaces the click
 * listener. LessonClicked then raises lessonClickedEvent with the stored lesson.
 * ForceLessonElementToState restyles the row without changing the stored lesson or its text.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class LessonListElement : MonoBehaviour {
	[System.Serializable]
	public class LessonClickedEvent : UnityEvent<Lesson>{};

	public LessonClickedEvent lessonClickedEvent;

	//Use this in inspector
	public GameObject leftPart;
	public Image[] backgroundImages;
	public Image stateImage;
	public Image iconImage;
	public Image gapImage;
	public Image gapTheoryImage;

	public Text title;
	public Button lessonButton;

	public Sprite checkmarkSprite;
	public Color checkmarkColorDone;
	public Color checkmarkColorNotDone;
	public Sprite lockSprite;
	public Color lockedColor;
	
	Lesson lesson;

	public void UpdateLessonElement(Lesson lesson, Sprite icon, Color backgroundColor, UnityAction<Lesson> onClickAction) {
		this.lesson = lesson;
		title.text = lesson.description;

		// A non-empty secondaryInfo is added as a second, smaller line using rich-text size 24.
		if(!string.IsNullOrEmpty(lesson.secondaryInfo))
		{
			title.text = lesson.description + "\n<size=24>" + lesson.secondaryInfo + "</size>";
		}

		foreach(var image in backgroundImages) {
			image.color = backgroundColor;
		}

		iconImage.sprite = icon;

		// This must follow the color loop, because the state styling reads
		// backgroundImages[0].color, so the array needs at least one image.
		SetLessonInnerState (lesson.CurrentState);

		// Clearing first keeps a reused row from also calling the listener of the lesson it showed
		// before.
		lessonClickedEvent.RemoveAllListeners ();
		lessonClickedEvent.AddListener (onClickAction);
	}

	public void ForceLessonElementToState(Lesson.State state) {
		SetLessonInnerState (state);
	}

	private void SetLessonInnerState(Lesson.State state) {
		// Only the alpha is replaced per state (0.25 for Done and Locked, 0.4 for Open, 0.3 for
		// Theory), and the tint's RGB is kept.
		var backgroundColor = backgroundImages [0].color;
		stateImage.gameObject.SetActive (true);

		switch (state) {
		case Lesson.State.Done:
			backgroundColor.a = 0.25f;
			title.color = lockedColor;
			stateImage.sprite = checkmarkSprite;
			stateImage.color = checkmarkColorDone;
			lessonButton.interactable = true;
			break;
		case Lesson.State.Locked:
			backgroundColor.a = 0.25f;
			title.color = lockedColor;
			stateImage.sprite = lockSprite;
			stateImage.color = lockedColor;
			lessonButton.interactable = true;
			break;
		case Lesson.State.Open:
			backgroundColor.a = 0.4f;
			title.color = Color.white;
			stateImage.sprite = checkmarkSprite;
			stateImage.color = checkmarkColorNotDone;
			lessonButton.interactable = true;
			break;
		// Theory hides the state icon and left part and switches to the theory gap image; the
		// other cases leave these three objects untouched.
		case Lesson.State.Theory:
			backgroundColor.a = 0.3f;
			title.color = Color.white;
			stateImage.enabled = false;
			stateImage.gameObject.SetActive(false);
			stateImage.color = checkmarkColorNotDone;
			lessonButton.interactable = true;
			gapImage.gameObject.SetActive(false);
			gapTheoryImage.gameObject.SetActive(true);
			leftPart.SetActive(false);
			break;
		}
		foreach (var image in backgroundImages) {
			image.color = backgroundColor;
		}
	}

	public void LessonClicked() {
		lessonClickedEvent.Invoke (lesson);
	}
}
