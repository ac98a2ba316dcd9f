/*
 * Keeps the activity list, the current activity and the last-performed activity, reporting each
 * change through a delegate. Assigning Activities copies the list, puts the last-performed
 * activity at its front, announces the list, then selects the first entry, so listeners already
 * hold the list when the current-activity event makes them look it up. The two activity setters
 * reject values not in the list, so Activities must be assigned first.
 */
using UnityEngine;
using Elnelix;
using System.Collections.Generic;

/* ActivitySelectorModel holds the state and behaviour of the model (MVC)
 * in the Activity selection logic. 
 * */
public class ActivitySelectorModel : Peldevio.BasicModelBehaviour
{
    public delegate void UpdateActivitiesDelegate(IList<IActivity> activities);
    public UpdateActivitiesDelegate onUpdateActivities;

    public delegate void UpdateCurrentActivityDelegate(IActivity activity);
    public UpdateCurrentActivityDelegate onUpdateCurrentActivity;

    public delegate void UpdateLastPerformedActivityDelegate(IActivity activity);
    public UpdateLastPerformedActivityDelegate onUpdateLastPerformedActivity;
 

    private IList<IActivity> activities;
    private IActivity currentActivity;
    private IActivity lastPerformedActivity;

    public IList<IActivity> Activities
    {
        get
        {
            return activities;
        }
        set
        {
            // A new list is built so later changes to the caller's list do not reach the model.
            activities = new List<IActivity>();

            // returning the element count of the IList data structure.
            int elementCount = value.Count;
            for (int i = 0; i < elementCount; i++)
            {
                activities.Add(value[i]);
            }

            if (LastPerformedActivity != null)
            {
                // With a last-performed activity it sits at index 0, so it becomes the current
                // activity below.
                activities.Insert(0, LastPerformedActivity);
            }

            if (onUpdateActivities != null)
            {
                onUpdateActivities(activities);
            }

            if (activities.Count > 0)
            {
                CurrentActivity = activities[0];
            }

            if (LastPerformedActivity != null)
            {
                onUpdateLastPerformedActivity(LastPerformedActivity);
            }
        }
    }

    public IActivity CurrentActivity
    {
        get
        {
            return currentActivity;
        }
        set
        {
            // An activity not in the list is logged and dropped without raising the event.
            if(activities.IndexOf(value) < 0)
            {
                Debug.LogError("ActivitySelectorModel.set[CurrentActivity]: activity not found");
                return;
            }

            currentActivity = value;
            if(onUpdateCurrentActivity != null)
            {
                onUpdateCurrentActivity(currentActivity);
            }
        }
    }

    public IActivity LastPerformedActivity
    {
        get
        {
            return lastPerformedActivity;
        }
        set
        {
            if(activities.IndexOf(value) < 0)
            {
                Debug.LogError("ActivitySelectorModel.set[LastPerformedActivity]: activity not found");
                return;
            }

            lastPerformedActivity = value;
            if(onUpdateLastPerformedActivity != null)
            {
                onUpdateLastPerformedActivity(lastPerformedActivity);
            }
        }
    }

    public void SelectCurrentActivity()
    {
        if (currentActivity != null)
        {
            currentActivity.Perform();
        }
        // Recording it raises onUpdateLastPerformedActivity, which the controller passes on to the
        // carousel.
        LastPerformedActivity = CurrentActivity;
    }

}
