using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class TunerModeToggleGroup : MonoBehaviour {
    [SerializeField]
    private Toggle[] toggles;

	/// <summary>
    /// Set the toggle ON for the mode loaded from profile.
    /// </summary>
    private void Start() {
        int prop = PlayerProfile.GetProperty("tuner_mode", 0);
        toggles[prop].Set(true, false);
        toggles[prop].GetComponent<ToggleDispatcher>().onToggleChangedOn.Invoke();
    }
}
