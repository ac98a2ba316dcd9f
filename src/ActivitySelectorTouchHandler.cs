using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/* ActivitySelectorTouchHandler encapsulates all touch interactions 
 * on the ActivitySelector scene. It has to be initialized through an
 * ActivitySelectorTouchHandlerInterface component, otherwise this component
 * will never be used. Similarly, the sensitivity has to be set in each
 * individual scene, since it depends on the ratio between the screen size
 * and detection sensitivity.
 */
public class ActivitySelectorTouchHandler : EventTrigger

{
    public delegate void OnCarouselStepDelegate(bool up);
    public OnCarouselStepDelegate onCarouselStep;

    public delegate void OnCarouselScrubDelegate(float scrubPosition, bool movementOver);
    public OnCarouselScrubDelegate onCarouselScrub;

    public delegate void OnCurrentActivitySelectedDelegate();
    public OnCurrentActivitySelectedDelegate onCurrentActitivySelected;

    // Reference to the view object that owns this handler.
    private ActivitySelectorCarouselView view;
    // Reference to an UI element to use as filter for activity selection.
    private RectTransform targetArea;

    //sensitivity in pixels
    private float sensitivity;

    private bool move;
    public ActivitySelectorTouchHandler() { }

    private List<PointerEventData> pointerEvents;
    private List<int> pointersThatHaveMoved;
    private float threshold;
    private float translationMax;



    public void Initialize(ActivitySelectorCarouselView v, RectTransform targetRect, float sensitivity){
        this.sensitivity = sensitivity * Screen.height;
        threshold = Screen.height / 30f;
        translationMax = Screen.height / 3f;
        view = v;
        pointerEvents = new List<PointerEventData>();
        pointersThatHaveMoved = new List<int>();
        targetArea = targetRect;
    }

    public override void OnInitializePotentialDrag( PointerEventData data ) 
    {
        move = false;
        Debug.Log("Pointer Down");
		pointerEvents.Add(data);
    }

	public override void OnDrag(PointerEventData data)
	{
		if (pointerEvents.Exists(x => x.pointerId==data.pointerId)){
            float translation = data.pressPosition.y - data.position.y;
            if(Mathf.Abs(data.pressPosition.y - data.position.y) > threshold){
                if(pointersThatHaveMoved.IndexOf(data.pointerId) < 0){
                    pointersThatHaveMoved.Add(data.pointerId);
                }

                onCarouselScrub(ProcessRelativeScrub(translation), false);
            }
        }
	}


    internal float ProcessRelativeScrub(float touchPos){
        
        float scrubPosition = touchPos/sensitivity;
        if (scrubPosition > 1.0){
            scrubPosition = 1.0f;
        }else if (scrubPosition < -1.0){
            scrubPosition = -1.0f;
        }
        return scrubPosition;
    }

	public override void OnPointerUp (PointerEventData data){
        pointerEvents.RemoveAll(x => x.pointerId == data.pointerId);
        
		if (pointersThatHaveMoved.IndexOf(data.pointerId) >= 0){
            float translation = data.pressPosition.y - data.position.y;
            pointersThatHaveMoved.Remove(data.pointerId);
            onCarouselScrub(ProcessRelativeScrub(translation), true);
        }else{
            if(RectTransformUtility.RectangleContainsScreenPoint(targetArea, data.position)){
                onCurrentActitivySelected();
            }else{
                onCarouselStep(data.position.y < Screen.height / 2f);
            }
			Debug.LogWarning("Touch not found");

		}
	}


}
