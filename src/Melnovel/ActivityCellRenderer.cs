/*
 * Base for list cells that show one activity. RenderActivity stores the activity and then calls
 * the two abstract hooks, so subclasses draw labels and assessment from it. OnClick raises this
 * class's selection event first, then the inherited list-item selection event, each only if it has
 * subscribers.
 */
using Peldevio;
using Peldevio.Activity;
using UnityEngine;

namespace Melnovel
{
    public abstract class ActivityCellRenderer : UniformScrollListItem
    {
        public delegate void ActivitySelectEvent(ActivityCellRenderer cell);

        protected IActivity activity;

        public event ActivitySelectEvent OnActivitySelect;

        public IActivity Activity
        { 
            get { return activity; }
        }
       
        public virtual void RenderActivity(IActivity activity)
        {
            // The activity is stored first because subclasses read the field inside both hooks.
            this.activity = activity;
            RenderLabels();
            RenderAssesment();
        }

        public void OnClick()
        {
            if (OnActivitySelect != null)
            {
                OnActivitySelect(this);
            }

            if (OnUniformScrollListItemSelected != null)
            {
                OnUniformScrollListItemSelected(this);
            }
        }

        protected abstract void RenderLabels();
        protected abstract void RenderAssesment();
    }
}
