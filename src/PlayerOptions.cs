using UnityEngine;

public abstract class PlayerOptions : PlaybackBehaviour {
    /// <summary>
    /// Applies the selected options to the audio system.
    /// </summary>
    public abstract void ApplyOptions();
}
