/*
 * Slides a group of UI objects along one axis and fades a set of canvas groups with them, toggling
 * between a resting position and a moved position. Start records each object's starting coordinate
 * and picks one watched object whose edge sets how far the group travels. Move and Return flip the
 * state and run either a timed coroutine or, for an inactive object, an instant jump. Each frame
 * sets every position from its recorded start plus one shared offset, so all objects move by the
 * same amount.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ElementMover : MonoBehaviour
{
    public List<CanvasGroup> itemsToFade;
    public List<GameObject> movableObjects;

    public enum  Direction { up,down,left,right}
    public Direction directionToMove;
    public float timeToMove;
    private float currentTime;
    /// <summary>
    /// Edge coordinate of the watched object at Start; the travel amount is the target coordinate
    /// minus this value.
    /// </summary>
    private float originalOffset;
    /// <summary>
    /// Fraction of the screen size by which the watched edge ends inside the screen: with 0.05 on a
    /// 1920-pixel-tall screen moving up, the target is 96.
    /// </summary>
    [Range(0f, 1f)]
    public float percentageInside = 0.05f;

    private Rect screenRect;

    private int indexToWatch;
    /// <summary>
    /// True after Move and false after Return, so each only acts from the opposite state, while
    /// moving blocks both until a running slide ends.
    /// </summary>
    private bool moveForward;
    private bool moving = false;

    /// <summary>
    /// Starting y for vertical directions or x for horizontal ones, in the same order as
    /// movableObjects, read only at Start.
    /// </summary>
    private List<float> originalPositions;
    // Use this for initialization
    void Start()
    {
        // distance starts at the lowest or highest float and keeps the largest edge for up or left and the smallest for
        // down or right; index follows the last object whose edge equals that running value.
        float distance = (directionToMove == Direction.up || directionToMove == Direction.left) ? float.MinValue : float.MaxValue;
        int index = 0;

        originalPositions = new List<float>();
        screenRect = new Rect(0, 0, Screen.width, Screen.height);
        Debug.Log(screenRect);
        //Get original Distance Parent transform to 
        for (int i = 0; i < movableObjects.Count; i++)
        {
            RectTransform item = movableObjects[i].GetComponent<RectTransform>();
            float anchorDistance = GetDistance(item);

            if(directionToMove == Direction.up || directionToMove == Direction.left)
            {
                distance = Mathf.Max(distance, anchorDistance);

            }
            else
            {
                distance = Mathf.Min(distance, anchorDistance);
            }

            if (directionToMove == Direction.up || directionToMove == Direction.down)
            {
                originalPositions.Add(item.transform.position.y);
            }
            else
            {
                originalPositions.Add(item.transform.position.x);
            }
             
            index = distance == anchorDistance ? i : index;
        }
        indexToWatch = index;
        originalOffset = distance;
    }
    
    /// <summary>
    /// World corners come back bottom-left, top-left, top-right, bottom-right, so this returns the
    /// bottom edge for up, the top edge for down, the right edge for left and the left edge for
    /// right.
    /// </summary>
    float GetDistance(RectTransform item)
    {
        float distance = 0;
        Vector3[] itemWorldCorners = new Vector3[4];
        item.GetWorldCorners(itemWorldCorners);

        switch (directionToMove)
        {
            case Direction.up:
                distance = itemWorldCorners[0].y;
                break;
            case Direction.down:
                distance = itemWorldCorners[2].y;
                break;
            case Direction.left:
                distance = itemWorldCorners[2].x;
                break;
            case Direction.right:
                distance = itemWorldCorners[0].x;
                break;
            default:
                break;
        }

        return distance;
    }

    /// <summary>
    /// The result depends only on direction and screen size: up and right aim percentageInside from
    /// the low end, down and left the same fraction from the high end.
    /// </summary>
    float GetTargetPosition(RectTransform item)
    {
        float targetPosition = 0;
        Vector3[] itemWorldCorners = new Vector3[4];
        item.GetWorldCorners(itemWorldCorners);

        switch (directionToMove)
        {
            case Direction.up:
                targetPosition = Screen.height * percentageInside;
                break;
            case Direction.down:
                targetPosition = Screen.height - (Screen.height * percentageInside);
                break;
            case Direction.left:
                targetPosition = Screen.width - (Screen.width * percentageInside);
                break;
            case Direction.right:
                targetPosition = Screen.width * percentageInside;
                break;
            default:
                break;
        }

        return targetPosition;
    }

    public void Move()
    {
        if (!moving && !moveForward)
        {
            moving = true;
            StopCoroutine(MoveOverTime());
            moveForward = true;
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(MoveOverTime());
            }
            else
            {
                MoveImmediate();
            }
        }
    }

    public void Return()
    {
        if (!moving && moveForward)
        {
            moving = true;
            StopCoroutine(MoveOverTime());
            moveForward = false;
            //If gameObject is not active, Move Immediate
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(MoveOverTime());
            }
            else
            {
                // Coroutines cannot start on an inactive GameObject, so the return is applied in a
                // single step here.
                MoveImmediate();
            }
        }
    }

    void MoveImmediate()
    {
        float endPosition = GetTargetPosition(movableObjects[indexToWatch].GetComponent<RectTransform>());
        float moveAmount = endPosition - originalOffset;

        for (int i = 0; i < itemsToFade.Count; i++)
        {
            itemsToFade[i].interactable = moveForward;
        }


        float newOffset = 0;

        // A fixed fraction of 1 gives the end state at once: offset moveAmount and alpha 1 going
        // forward, offset 0 and alpha 0 going back.
        float percentageDone = 1;

        if (moveForward)
        {
            newOffset = Mathf.Lerp(0, moveAmount, percentageDone);
        }
        else
        {
            newOffset = Mathf.Lerp(moveAmount, 0, percentageDone);
        }

        for (int i = 0; i < movableObjects.Count; i++)
        {
            Vector3 newPosition = movableObjects[i].transform.position;
            if (directionToMove == Direction.up || directionToMove == Direction.down)
            {
                newPosition.y = originalPositions[i] + newOffset;
            }
            else if (directionToMove == Direction.left || directionToMove == Direction.right)
            {
                newPosition.x = originalPositions[i] + newOffset;
            }
            movableObjects[i].transform.position = newPosition;
        }

        for (int i = 0; i < itemsToFade.Count; i++)
        {
            itemsToFade[i].alpha = Mathf.Lerp((moveForward) ? 0 : 1, (moveForward) ? 1 : 0, percentageDone);
        }

        moving = false;
    }

    IEnumerator MoveOverTime()
    {
        currentTime = 0;
        
        float endPosition = GetTargetPosition(movableObjects[indexToWatch].GetComponent<RectTransform>());
        // Example: a watched edge at 40 and a target of 96 give moveAmount 56, so going forward
        // each object ends 56 units past its recorded start.
        float moveAmount = endPosition - originalOffset;

        // Interactivity switches first, so groups accept input during a forward slide and stop as
        // soon as a return begins.
        for (int i = 0; i < itemsToFade.Count; i++)
        {
            itemsToFade[i].interactable = moveForward;
        }

        yield return null;

        // With timeToMove at zero or less this loop never runs and nothing moves, though moving is
        // still cleared.
        while (currentTime < timeToMove)
        {
            currentTime += Time.deltaTime;
            
            
            float newOffset = 0;

            // Mathf.Lerp clamps this fraction to 0..1, so the last frame's overshoot still lands
            // exactly on the end; with timeToMove 0.5 and currentTime 0.25 the offset is half of
            // moveAmount and alpha is 0.5.
            float percentageDone = currentTime / timeToMove;

            if (moveForward)
            {
                newOffset = Mathf.Lerp(0, moveAmount, percentageDone);
            }
            else
            {
                newOffset = Mathf.Lerp(moveAmount, 0, percentageDone);
            }

            for (int i = 0; i < movableObjects.Count; i++)
            {
                Vector3 newPosition = movableObjects[i].transform.position;
                if (directionToMove == Direction.up || directionToMove == Direction.down)
                {
                    newPosition.y = originalPositions[i] + newOffset;
                }
                else if (directionToMove == Direction.left || directionToMove == Direction.right)
                {
                    newPosition.x = originalPositions[i] + newOffset;
                }
                movableObjects[i].transform.position = newPosition;
            }
            
            for (int i = 0; i < itemsToFade.Count; i++)
            {
                itemsToFade[i].alpha = Mathf.Lerp((moveForward) ? 0 : 1, (moveForward) ? 1 : 0, percentageDone);
            }
            yield return null;
        }
        moving = false;
    }
}
