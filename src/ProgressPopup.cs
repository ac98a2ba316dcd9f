/*
 * Drives one scene-wide progress popup through static calls. Show turns on a veil button, sets the
 * text and zeroes the slider, then a one-second coroutine swaps the veil for the content panel;
 * clicking the veil skips that wait. Dismiss fires onDismiss, cancels any pending swap and hides
 * both.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ProgressPopup : MonoBehaviour {
	public UnityEngine.Events.UnityEvent onDismiss;
	public Button veil;
	public GameObject content;
	public Text infoText;
	public Slider slider;
	
	private Coroutine coroutine;

	private static ProgressPopup instance;

	private static ProgressPopup Instance {
		get {
			if (instance == null) {
				Initialize();
			}
			return instance;
		}
	}

	/// <summary>
	/// Finds the scene object named ProgressPopup. Both callers run this only while instance is
	/// null, so the veil listener is added once.
	/// </summary>
	private static void Initialize() {
		instance = GameObject.Find("ProgressPopup").GetComponent<ProgressPopup>();
		instance.veil.onClick.AddListener(instance.ShowContentImmediate);
	}

	public static void Show(string text) {
		Instance.ShowPopup(text);
	}

	public static void Dismiss() {
		Instance.DismissPopup();
	}

	public static void SetProgress(float value) {
		Instance.Progress = value;
	}

	public float Progress {
		get {
			return slider.value;
		}

		set {
			Utility.Log.Message("Progress " + value);
			slider.value = value;
		}
	}

	void Awake() {
		if (instance == null) {
			Initialize();
		}
	}

	public void ShowPopup(string text) {
		veil.gameObject.SetActive(true);
		infoText.text = text;
		slider.value = 0;
		
		// Stopping the old timer makes a repeated Show restart the one-second delay, so an earlier
		// timer cannot reveal the content too soon.
		if (coroutine != null) {
			StopCoroutine(coroutine);
			coroutine = null;
		}

		coroutine = StartCoroutine(ShowContentCoroutine());
	}

	public void DismissPopup() {
		onDismiss.Invoke();

		if (coroutine != null) {
			StopCoroutine(coroutine);
			coroutine = null;
		}

		veil.gameObject.SetActive(false);
		content.SetActive(false);
	}

	IEnumerator ShowContentCoroutine() { 
		yield return new WaitForSeconds(1f);
	   ShowContent();
	}

	void ShowContentImmediate() {
		if (coroutine != null) {
			StopCoroutine(coroutine);
			coroutine = null;
		}
		
		ShowContent();
	}

	void ShowContent() {
		veil.gameObject.SetActive(false);
		content.SetActive(true);
	}
}
