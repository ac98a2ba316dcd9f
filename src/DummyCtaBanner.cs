/*
 * Marks a banner that asks the song list to scale only while the banner is active, and it
 * re-notifies on every enable and disable.
 */
using UnityEngine;
using UnityEngine.UI;

using Peldevio;

public class DummyCtaBanner : SongListContainerScalerDelegate
{
	private void OnEnable()
	{
		onScalingRequirementChanged.Invoke();
	}

	private void OnDisable()
	{
		onScalingRequirementChanged.Invoke();
	} 

	public override bool ShouldScaleSongListContainer(SongListContainerScaler scaler)
	{
		return gameObject.activeInHierarchy;
	}
}
