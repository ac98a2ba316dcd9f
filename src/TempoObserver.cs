/*
 * Relays each song-tempo event from the shared audio session to an inspector event, keeping the
 * delegate so that OnDestroy removes that same listener.
 */
using UnityEngine;
using UnityEngine.Events;

public class TempoObserver : MonoBehaviour {

    public UnityEventWithFloat onTempoChanged;

    private UnityAction<float> tempoListener;

    void Start () {
        tempoListener = delegate(float tempo) {
            onTempoChanged.Invoke(tempo);
        };
        FourChordsAudioSession.Instance.OnSongTempo.AddListener(tempoListener);
	}

    void OnDestroy () {
        if (tempoListener != null) {
            FourChordsAudioSession.Instance.OnSongTempo.RemoveListener(tempoListener);
        }
    }
}
