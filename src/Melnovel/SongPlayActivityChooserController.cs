/*
 * Shows song-play activities in a scroll list and passes the tapped one to the base chooser
 * through OnSelectedActivity.
 */
using System.Collections.Generic;
using Peldevio;
using Peldevio.Activity;
using UnityEngine;

namespace Melnovel
{
	public class SongPlayActivityChooserController : ActivityChooserController
	{
		[SerializeField]
		ScrollList scrollList;
		[SerializeField]
		GameObject itemPrefab;
		/// <summary>
		/// Each attached item subscribes its RenderActivity to the activity's OnDidPerformActivity
		/// and unsubscribes on detach, so a visible row redraws after its song is played.
		/// </summary>
		class SongCollection : UniformScrollListCollection<ISongPlayActivity>
		{
			protected override void AttachItem(IScrollListItem item, ISongPlayActivity activity)
			{
				activity.OnDidPerformActivity += (item as SongScrollListItem).RenderActivity;
			}
			protected override void RenderItem(IScrollListItem item, ISongPlayActivity activity)
			{
				var songItem = item as SongScrollListItem;
				songItem.RenderActivity(activity);
			}
			protected override void DetachItem(IScrollListItem item, ISongPlayActivity activity)
			{
				activity.OnDidPerformActivity -= (item as SongScrollListItem).RenderActivity;
			}
		}
		protected override void ResetActivities(IList<IActivity> activities)
		{
		}
		protected override void RenderActivities(IList<IActivity> activities)
		{
			var songPlayActivities = new List<ISongPlayActivity>();
			// Activities that are not ISongPlayActivity become null entries, which keeps list
			// indexes equal to the item positions used on selection.
			foreach (var song in activities)
				songPlayActivities.Add(song as ISongPlayActivity);
			var data = new SongCollection {
				Data = songPlayActivities,
				ItemHeight = 90,
				ItemPrefab = itemPrefab
			};
			data.OnSelectedItem += item => {
				OnSelectedActivity(songPlayActivities[item.Position]);
			};
			scrollList.Collection = data;
		}
	}
}
