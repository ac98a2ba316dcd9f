/*
 * Mirrors a RectTransform along one axis by setting that axis of localScale to the negative or
 * positive of the value recorded at Start.
 */
using UnityEngine;


[RequireComponent(typeof(RectTransform))]
public class ImageFilpper : MonoBehaviour {
    public enum FlipDirection
    {
        Vertical,
        Horizontal
    }
    public FlipDirection direction;
    private RectTransform rTrans;
    private float startingValue;

    private void Start()
    {
        if (rTrans != null)
        {
            return;
        }
        GetRectTrans();
        switch (direction)
        {
            case FlipDirection.Vertical:
                // Stored with its sign, so a value of 1.5 gives -1.5 when flipped and 1.5 when
                // not; a value that was already negative flips back to positive.
                startingValue = rTrans.localScale.y;
                break;
            case FlipDirection.Horizontal:
                startingValue = rTrans.localScale.x;
                break;
        }
    }

    void GetRectTrans ()
    {
        rTrans = GetComponent<RectTransform>();
    }

    public void SetImageFlipped(bool flipped)
    {
        // The transform and startingValue are recorded lazily here if Start has not run yet.
        if (rTrans == null)
        {
            Start();
        }

        switch ( direction )
        {
            case FlipDirection.Vertical:
                if (flipped)
                {
                    rTrans.localScale = new Vector3(rTrans.localScale.x,-startingValue,rTrans.localScale.z);
                }
                else
                {
                    rTrans.localScale = new Vector3(rTrans.localScale.x, startingValue, rTrans.localScale.z);;
                }
                break;
            case FlipDirection.Horizontal:
                if (flipped)
                {
                    rTrans.localScale = new Vector3(-startingValue, rTrans.localScale.y, rTrans.localScale.z);
                }
                else
                {
                    rTrans.localScale = new Vector3(startingValue, rTrans.localScale.y, rTrans.localScale.z);
                }
                break;
        }
    }

}
