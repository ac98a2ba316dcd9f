/*
 * Defines a UnityEvent carrying a Texture2D, and a component holding a RawImage and that event.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[System.Serializable]
public class GuitarCameraEvent : UnityEvent<Texture2D> { }

public class GuitarCamera : MonoBehaviour {

	public RawImage display;
	public GuitarCameraEvent onCapturePhoto;

	public void CapturePhoto() {
	}
}
