/*
 * Fills the bottom labels and chord chooser for the activity nearest a fractional carousel
 * position. RenderActivity rounds and clamps the position into the list given to Initialize, then
 * displayActivity writes text by activity type, using lastPerformedActivity, set by the
 * controller, to pick the helper wording for songs.
 */
using Elnelix;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/* Scripts that shows info about the current activity
 * in the bottom of the ActivitySelector scene.
 */
public class ActivitySelectorDataView : Peldevio.BasicBehaviour
{
    [SerializeField]
    private Text helperLabel;
    [SerializeField]
    private Text titleLabel;
    [SerializeField]
    private Text descriptionLabel;
    [SerializeField]
    private DynamicChordChooser chordChooser;
    [SerializeField]
    private Text tmpChordsLabel;

    public DynamicChordChooser ChordChooser {
        get {
            return chordChooser;
        }
    }
    private IList<IActivity> activities;

    public IActivity lastPerformedActivity;

    private void Start()
    {
        helperLabel.text = string.Empty;
        titleLabel.text = string.Empty;
        descriptionLabel.text = string.Empty;
    }

    public void Initialize(IList<IActivity> activities)
    {
        this.activities = activities;
    }

    public void RenderActivity(float position)
    {
        // Rounds then clamps, e.g. 2.6 becomes 3, and with three activities is clamped to 2;
        // Initialize must have run first.
        int index = Mathf.RoundToInt(position);
        if (index >= activities.Count)
        {
            index = activities.Count - 1;
        }
        if (index < 0)
        {
            index = 0;
        }
        IActivity activity = activities[index];
        displayActivity(activity, activity == lastPerformedActivity);
    }

    private void displayActivity(IActivity activity, bool isLastPerformedActivity)
    {
        // Helper text and chooser are cleared first so a type that sets neither does not keep the
        // previous activity's values.
        helperLabel.text = string.Empty;
        titleLabel.text = activity.Title;
        descriptionLabel.text = activity.Description;

        chordChooser.gameObject.SetActive(false);

        if(activity is ISongPlayActivity){
            ISongPlayActivity songPlayActivity = (ISongPlayActivity)activity;
            helperLabel.text = (isLastPerformedActivity ? "Recently played" : "Recommended for you");

            chordChooser.gameObject.SetActive(true);
            // Songs with more than four chords show only the first four.
            if(songPlayActivity.Chords.Count > 4){
                List<string> chords = new List<string>();
                for(int i = 0; i < 4; i++){
                    chords.Add(songPlayActivity.Chords[i]);
                }
                chordChooser.Chords = chords;
            }else{
                chordChooser.Chords = songPlayActivity.Chords;
            }

        }
        else if (activity is IChordPracticeActivity)
        {
            IChordPracticeActivity chordPlayActivity = (activity as IChordPracticeActivity);
            // Only chord practice writes tmpChordsLabel, and its single chord becomes the
            // chooser's whole list.
            tmpChordsLabel.text = chordPlayActivity.Chord;
            helperLabel.text = "Recommended for you";

            chordChooser.gameObject.SetActive(true);
            chordChooser.Chords = new List<string>(){chordPlayActivity.Chord};
        }
        else if (activity is IStrumPracticeActivity)
        {
            helperLabel.text = "Recommended for you";
        }
        else
        {
            helperLabel.text = "Explore";
        }
    }
}
