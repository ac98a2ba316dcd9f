using UnityEngine;

/// <summary>
/// Extend this abstract class to define conditions under which the songlist area
/// should be scaled, to take available space at the top of the screen into
/// consideration.
///
/// If several delegates are added to the scaler, the area is scaled when any of them requires it.
/// </summary>
public abstract class SongListContainerScalerDelegate : MonoBehaviour
{
	public UnityEngine.Events.UnityEvent onScalingRequirementChanged;

	/// <summary>
	/// Return true if the songlist area should be scaled.
	/// </summary>
	public abstract bool ShouldScaleSongListContainer(SongListContainerScaler scaler);
}
