/*
 * Whenever enabled, shows the video object and hides the still image.
 */
using UnityEngine;

public class VideoEnabler : MonoBehaviour {

	public GameObject videoImage;
	public GameObject staticImage;
	// Use this for initialization
	void OnEnable () {
		videoImage.SetActive (true);
		staticImage.SetActive (false);
	}
}
