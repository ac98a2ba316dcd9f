/*
 * Turns pointer gestures on this object into page moves on a PaginationController taken from its
 * children. A drag stores its press position, and on release compares x values: a leftward or zero
 * move advances, a rightward one goes back. Releases that are not drags are counted as taps.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Peldevio;

public class DummyTouchController : EventTrigger
{
    public PaginationController paginationController;
    private float fastSwipeThresholdTime = 0.3f;
    private int touchesThreshold = 2;

    private Vector2 startPos = new Vector2();
    private Vector2 endPos = new Vector2();
    private float timeToDrag;
    private int touches;

    private void Start()
    {
        paginationController = GetComponentInChildren<PaginationController>();
    }

    public override void OnInitializePotentialDrag(PointerEventData data)
    {
        Debug.Log("OnInitializePotentialDrag");

        startPos = data.pressPosition;
    }

    public override void OnDrag(PointerEventData data)
    {
    }


    public override void OnEndDrag(PointerEventData data)
    {
        Debug.Log("OnEndDrag");
        endPos = data.position;
        // Equal x counts as leftward, so a purely vertical drag also advances; the two tests
        // exclude each other, so one call happens.
        if (startPos.x >= endPos.x)
        {
            Debug.Log("OnEndDrag MoveToNext_startPos.x: " + startPos.x + "  endPos.x" + endPos.x);
            paginationController.MoveToNext();
        }

        if (endPos.x > startPos.x)
        {
            Debug.Log("OnEndDrag MoveToNext_startPos.x: " + startPos.x + "  endPos.x" + endPos.x);
            paginationController.MoveToPrevious();
        }
    }

    public override void OnPointerUp(PointerEventData data)
    {
        Debug.Log("OnPointerExit called.");

        // Releases that end a drag are left to OnEndDrag so they are not counted as taps.
        if (data.dragging)
        {
            return;
        }

        touches++;

        // With a threshold of 2 the count runs 1 (advance), then 2 (reset to 0, no move), so only
        // every other tap advances.
        if (touches < touchesThreshold)
        {
            Debug.Log("OnPointerExit to MoveToNext");
            paginationController.MoveToNext();
        }
        else
        {
            touches = 0;
        }
    }
}
