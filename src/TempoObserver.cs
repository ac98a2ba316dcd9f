using UnityEngine;
using UnityEngine.Events;

public class TempoObserver : MonoBehaviour {

    public UnityEventWithFloat onTempoChanged;

    void Start () {
        FourChordsAudioSession.Instance.OnSongTempo.AddListener(delegate(float tempo) {
            onTempoChanged.Invoke(tempo);
        });
	}
}
