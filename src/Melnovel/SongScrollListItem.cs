using UnityEngine;
using UnityEngine.UI;
using Peldevio;
using Peldevio.Activity;
using Peldevio.Utility.Collections;
using Melnovel.Implementation;

namespace Melnovel {
    /* 
     * <summary>Encapsulates a scroll list item view that represents a song.</summary>
     */
    public class SongScrollListItem : UniformScrollListItem {
        /* Inspector fields. */
        [SerializeField]
        private Text title;
        [SerializeField]
        private Text artist;
        [SerializeField]
        private AssessmentStatusDisplay assessment;

        /* 
         * <summary>React to a touch to this scroll list item. Propagates event upward
         * to notify parents (preferrably a ScrollList) of this event.</summary>
         */
        public void OnClick() {
            if (OnUniformScrollListItemSelected != null) {
                OnUniformScrollListItemSelected(this);
            }
        }
        
        /* Public methods. */
        public void RenderActivity(IActivity activity) {
            RenderActivity(activity as ISongPlayActivity);
        }

        /* Private methods. */
        private void RenderActivity(ISongPlayActivity activity) {
            title.text = activity.Title;
            artist.text = activity.Description;
            assessment.Assessment = activity.History.IsEmpty() ? -1 : (activity.History.First() as SongPlayActivityResult).Assessment;
        }
    }
}
