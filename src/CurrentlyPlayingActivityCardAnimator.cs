/*
 * Moves and resizes one card rect between a default and a focus rect and reports where it ends up.
 */
using UnityEngine;
using UnityEngine.UI;


public class CurrentlyPlayingActivityCardAnimator : MonoBehaviour {
    [SerializeField]
    RectTransform cardPosition;
    [SerializeField]
    RectTransform defaultPosition;
    [SerializeField]
    RectTransform focusPosition;
    [Range(0f,1f)]
    public float focus;

    public Vector3 GetRect(float t){
        // t=1 leaves the card at the default rect and t=0 at the focus rect; the return is a world
        // position, which the carousel converts back to local space.
        focus = 1-t;
        cardPosition.localPosition = Vector3.Lerp(defaultPosition.localPosition, focusPosition.localPosition, focus);
        cardPosition.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Lerp(defaultPosition.rect.width, focusPosition.rect.width, focus));
        cardPosition.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Lerp(defaultPosition.rect.height, focusPosition.rect.height, focus));
        return cardPosition.position;
    }
    public float GetSize(){
        return cardPosition.rect.height;
    }
}
