/*
 * Turns changes of the current chord detection method into Inspector-configured UnityEvents.
 * Notify fires one enabled-or-disabled event for audio, one for symbolic, then the method-changed
 * event carrying the current value.
 */
using UnityEngine;
using UnityEngine.Events;

public class ChordDetectionMethodObserver : MonoBehaviour {
	[System.Serializable]
	public class ChordDetectionMethodEvent : UnityEvent<ChordDetectionMethodController.Method> { };

	public ChordDetectionMethodEvent onChordDetectionMethodChanged;
	public UnityEvent onAudioChordDetectionEnabled;
	public UnityEvent onAudioChordDetectionDisabled;
	public UnityEvent onSymbolicChordDetectionEnabled;
	public UnityEvent onSymbolicChordDetectionDisabled;

	void Awake() {
		// Subscribes to the key the controller's states write, then notifies once so listeners
		// start with the current method.
		PlayerProfile.AddObserver(ChordDetectionMethodController.ChordDetectionMethodKey, delegate {
			Notify();
		});

		Notify();
	}

	private void Notify() {
		if(ChordDetectionMethodController.IsAudioChordDetectionEnabled) {
			onAudioChordDetectionEnabled.Invoke();
		} else {
			onAudioChordDetectionDisabled.Invoke();
		}

		if(ChordDetectionMethodController.IsSymbolicChordDetectionEnabled) {
			onSymbolicChordDetectionEnabled.Invoke();
		} else {
			onSymbolicChordDetectionDisabled.Invoke();
		}

		onChordDetectionMethodChanged.Invoke(ChordDetectionMethodController.CurrentMethod);
	}
}
