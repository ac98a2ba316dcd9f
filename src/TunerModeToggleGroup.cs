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
        int modeIndex = PlayerProfile.GetProperty("tuner_mode", 0);
        toggles[modeIndex].Set(true, false);
        toggles[modeIndex].GetComponent<ToggleDispatcher>().onToggleChangedOn.Invoke();
    }
}
