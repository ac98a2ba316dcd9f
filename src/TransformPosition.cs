/*
 * Exposes a RectTransform's anchored position as separate X and Y floats, so one axis can be read
 * or set, for example from an event, while the other keeps its value.
 */
using UnityEngine;
using UnityEngine.Events;

public class TransformPosition : MonoBehaviour {
    private RectTransform rect;
    private RectTransform Transform
    {
        get
        {
            // Looked up lazily on first use, so X and Y also work when called before Awake.
            if (rect == null)
            {
                rect = GetComponent<RectTransform>();
            }
            return rect;
        }
    }

    public float X {
        get {
            return Transform.anchoredPosition.x;
        }
        set {
            // Builds a new vector from the current y, because anchoredPosition returns a struct
            // copy whose fields can't be set in place.
            Transform.anchoredPosition = new Vector2(value, Transform.anchoredPosition.y);
        }
    }

    public float Y {
        get {
            return Transform.anchoredPosition.y;
        }
        set {
            Transform.anchoredPosition = new Vector2(Transform.anchoredPosition.x, value);
        }
    }
}
