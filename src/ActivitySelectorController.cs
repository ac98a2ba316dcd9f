/*
 * Connects the model, carousel, touch handler, card updater and text view of the selector scene.
 * Model events push the activity list, the current index and the last-performed activity into the
 * views, while touch and keyboard input become steps or scrubs that go back to the model as a new
 * current activity. The model's setter then calls OnUpdateCurrentActivity, which starts a
 * coroutine easing the carousel from its shown position to the new index.
 */
using UnityEngine;
using Elnelix;
using System.Collections.Generic;

/* ActivitySelectorController acts as a mediator between the Activity implementation
 * in Core, and the various views/UI elements on the ActivitySelector scene. It also
 * handles touch input and animation to update the current Activity.
 */
public class ActivitySelectorController : Peldevio.BasicControllerBehaviour
{

    [SerializeField]
    private ActivitySelectorModel model;

    [SerializeField]
    private ActivitySelectorCarouselView carouselView;

    [SerializeField]
    private ActivitySelectorTouchHandler touchHandler;

    [SerializeField]
    private ActivitySelectorDataView dataView;

    [SerializeField]
    private ActivitySelectorCardUpdater cardUpdater;




    private IList<IActivity> activities;
    private int currentActivityIndex;
    private float scrubPos;

    [SerializeField]
    [Range (0.1f, 1.0f)]
    private float rotateStepDuration = 0.4f;

    /// <summary>
    /// Model events are subscribed here and removed in OnDestroy; a chord picked in the chooser is
    /// forwarded only when the current activity is a song.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        model.onUpdateActivities += OnUpdateActivities;
        model.onUpdateCurrentActivity += OnUpdateCurrentActivity;
        model.onUpdateLastPerformedActivity += OnUpdateLastPerformedActivity;       

        dataView.ChordChooser.onChordSelected.AddListener((chord) =>
        {
            if (activities[currentActivityIndex] is ISongPlayActivity){
                ISongPlayActivity ac = (activities[currentActivityIndex] as ISongPlayActivity);
                ac.PracticeChord(chord);
            }
            
        });
    }

    public void Start(){
        // Creates 19 carousel slots; UpdateActivityAtIndex indexes into these, so they must exist
        // before the first activity list arrives.
        carouselView.Initialize(19);
    }


    public void OnDestroy()
    {
        model.onUpdateActivities -= OnUpdateActivities;
        model.onUpdateCurrentActivity -= OnUpdateCurrentActivity;
        model.onUpdateLastPerformedActivity -= OnUpdateLastPerformedActivity;
    }

    public override void WillAppear()
    {
        base.WillAppear();
    }

    public override void DidAppear()
    {
        base.DidAppear();
        // Touch events are heard only while the scene is shown; WillDisappear removes the same
        // three handlers.
        touchHandler.onCarouselStep += OnCarouselStep;
        touchHandler.onCarouselScrub += OnCarouselScrub;
        touchHandler.onCurrentActitivySelected += OnCurrentActivitySelected;
    }

    public override void WillDisappear()
    {
        base.WillDisappear();
        touchHandler.onCarouselStep -= OnCarouselStep;
        touchHandler.onCarouselScrub -= OnCarouselScrub;
        touchHandler.onCurrentActitivySelected -= OnCurrentActivitySelected;
    }

    public override void DidDisappear()
    {
        base.DidDisappear();
    }

    // MARK: module handling
    public void OnUpdateActivities(IList<IActivity> activities)
    {
        this.activities = activities;

        // Both views get the list before the first render, since RenderActivity indexes into it.
        cardUpdater.Initialize(this.activities);
        dataView.Initialize(this.activities);

        renderActivityView(0);
    }

    public void OnUpdateCurrentActivity(IActivity activity)
    {
        int index = activities.IndexOf(activity);
        if (index < 0)
        {
            Debug.LogError("ActivitySelectorController.OnUpdateCurrentActivity(): activity not found");
            return;
        }

        currentActivityIndex = index;
        cardUpdater.PrepareContent(currentActivityIndex);

        rotateToCurrentActivity();

    }



    public void OnUpdateLastPerformedActivity(IActivity activity)
    {
        int index = activities.IndexOf(activity);
        if (index < 0)
        {
            Debug.LogError("ActivitySelectorController.OnUpdateLastPerformedActivity(): activity not found");
            return;
        }

        dataView.lastPerformedActivity = activity;
        // The carousel marks the slot for this index as active, which sends that card to the
        // currently-playing spot instead of its orbit.
        carouselView.SetRecentlyPlayedIndex(index);
    }

    // MARK: Touch handling & scroll animation
    public void OnCarouselStep(bool up)
    {
        // Up moves to the previous activity; updateCurrentIndex clamps at the ends of the list.
        int newActivityIndex = (up) ? currentActivityIndex - 1 : currentActivityIndex + 1;
        updateCurrentIndex(newActivityIndex);
    }

    public void OnCarouselScrub(float scrubPosition, bool movementOver)
    {
        // The drag is shown at once relative to the settled index; on release it rounds, e.g.
        // index 3 with scrub 0.6 gives 3.6, rounding to 4, which changes the model and its event
        // animates to 4, while 0.4 rounds to 3, returns false and animates back to 3.
        float activityPosition = currentActivityIndex + scrubPosition;
        // the portion of trajectory remaining, according to the real position of the elements, must not exceed 1 unit.
        // conversely, the position relative to the current activity index that will be shown in the end of the scrub cycle
        // must be showed immediatly.
        renderActivityView(activityPosition);

        if (movementOver && !updateCurrentIndex(Mathf.RoundToInt(activityPosition)))
        {
            rotateToCurrentActivity();
        }
    }


    public void OnCurrentActivitySelected()
    {
        model.SelectCurrentActivity();
    }

    //MARK: Animation
    private void rotateToCurrentActivity()
    {
        if(isActiveAndEnabled){
        // Stopping by name first restarts the animation from the present position when a new index
        // arrives mid-rotation.
        StopCoroutine("animateCarousel");
        StartCoroutine("animateCarousel");                
        }


    }

    private System.Collections.IEnumerator animateCarousel()
    {
        // At 0.4 s and a 60 fps target this is 24 frames, each moving (target - start)/24; if it
        // rounds to zero the loop is skipped and only the final render runs.
        int numberOfFrames = Mathf.RoundToInt(rotateStepDuration * Application.targetFrameRate);

        float originalPosition = carouselView.actualPosition;
        float stepSize = (currentActivityIndex - originalPosition) / numberOfFrames;

        for (int i = 0; i < numberOfFrames; i++)
        {
            renderActivityView(originalPosition + i * stepSize);
            yield return null;
        }

        // make sure it's showing the correct position in the end
        renderActivityView(currentActivityIndex);

    }

    private void renderActivityView(float position)
    {
        // The carousel uses the fractional part for motion while the text view rounds it.
        carouselView.RenderInElementPosition(position);
        dataView.RenderActivity(position);
    }

    private bool updateCurrentIndex(int newInd)
    {
        // Clamps to the list, e.g. 7 with five activities becomes 4; only a real change is written
        // to the model.
        if (newInd >= activities.Count)
        {
            newInd = activities.Count - 1;
        }
        if (newInd < 0)
        {
            newInd = 0;
        }

        if (newInd != currentActivityIndex)
        {
            // The model's setter has already raised the event that starts the rotation by the time
            // this returns.
            model.CurrentActivity = activities[newInd];
            return true;
        }
        return false;
    }

    private void Update()
    {
        // Keyboard mirrors touch: arrows step, Q and A nudge a scrub by 0.1, W ends it and resets
        // the offset, Return selects.
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            OnCarouselStep(true);
        }
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            OnCarouselStep(false);
        }
        if (Input.GetKeyDown(KeyCode.Q))
        {
            scrubPos += 0.1f;
            OnCarouselScrub(scrubPos, false);
        }
        if (Input.GetKeyDown(KeyCode.A))
        {
            scrubPos -= 0.1f;
            OnCarouselScrub(scrubPos, false);
        }
        if (Input.GetKeyDown(KeyCode.W))
        {
            OnCarouselScrub(scrubPos, true);
            scrubPos = 0f;
        }
        if (Input.GetKeyDown(KeyCode.Return))
        {
            OnCurrentActivitySelected();
        }
    }

}
