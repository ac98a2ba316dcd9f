/*
 * Song list mode that clears the categories and shows a loading indicator when entered, hides the
 * search bar, and routes the player transition back to the previous screen. End hides the
 * indicator before the base teardown.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimilarSongListPolicy : SongListPolicy
{
	public override void Begin(SongListController controller)
	{
		base.Begin(controller);
		controller.transitionToPlayer = () =>
		{
			controller.Transition.TransitionBackToPrevious();
		};

		controller.searchBar.SetActive(false);
	}

	public override void End(SongListController controller)
	{
		controller.loadingIndicator.SetActive(false);
		base.End(controller);
	}

	public override void Enter(SongListController controller)
	{
		base.Enter(controller);
		UpdateListCollections(controller);
	}

	public override void UpdateListCollections(SongListController controller)
	{
		controller.categoryListCollection.Categories = new System.Collections.Generic.List<SongCategory>();
		controller.Category = null;

		controller.loadingIndicator.SetActive(true);
	}
}
