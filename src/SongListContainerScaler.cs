/*
 * Moves the song list's top edge down by amountToMove whenever any delegate asks for it, and
 * otherwise keeps it topParamOnPremium below the top. With 60 and 35, offsetMax.y becomes -95 or
 * -60. Delegate events trigger a recheck, and Start runs the first one.
 */
using UnityEngine;

public class SongListContainerScaler : MonoBehaviour
{
	public RectTransform songlistRectTransform = null;
	public float topParamOnPremium = 60.0f;
	public float bottomParamOnPremium = 64.0f;
	
	public SongListContainerScalerDelegate[] scalerDelegates;
	public float amountToMove = 35.0f;

	private void Awake()
	{
		foreach (SongListContainerScalerDelegate scalerDelegate in scalerDelegates)
		{
			if (scalerDelegate != null)
			{
				scalerDelegate.onScalingRequirementChanged.AddListener(() =>
				{
					ScalingRequirementStatusChanged();
				});
			}
		}
	}

	private void Start()
	{
		ScalingRequirementStatusChanged();
	}

	public void ScalingRequirementStatusChanged()
	{
		bool shouldScale = false;

		foreach(SongListContainerScalerDelegate scalerDelegate in scalerDelegates)
		{
			// Null delegates are skipped, and the first one that returns true decides.
			if (scalerDelegate != null && scalerDelegate.ShouldScaleSongListContainer(this))
			{
				shouldScale = true;
				break;
			}
		}

		if (shouldScale)
		{
			songlistRectTransform.offsetMax = new Vector2(songlistRectTransform.offsetMax.x, -topParamOnPremium - amountToMove);
		}
		else
		{
			songlistRectTransform.offsetMax = new Vector2(songlistRectTransform.offsetMax.x, -topParamOnPremium);
		}
	}
}
