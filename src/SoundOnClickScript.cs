/*
 * Caches the audio session found on the "Main Camera" object at start; Tapped forwards to OnPress
 * as a press.
 */
using UnityEngine;

public class SoundOnClickScript : MonoBehaviour {
	FCAudioSession session;
	public string chord;

	// Use this for initialization
	void Start () {
		session = GameObject.Find ("Main Camera").GetComponent<FCAudioSession> ();
	}

	void OnPress(bool press) {
		if (press) {

		}
	}

  public void Tapped() { OnPress(true); }

	public void PlaySound() {
	}
}
