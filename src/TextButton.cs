/*
 * Button that switches extra GameObjects for its pressed look: SetPressed turns on enableOnPress
 * and turns off disableOnPress, or the reverse. The pointer handlers change the look only while
 * the button is interactable, and then pass the event on to the base Button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TextButton : Button
{
    public GameObject[] enableOnPress;
    public GameObject[] disableOnPress;

    protected override void Start()
    {
        base.Start();
        // Starts in the unpressed look.
        SetPressed(false);
    }

    public void SetPressed(bool pressed) {
        foreach (GameObject g in enableOnPress) {
            if (g != null) {
                g.SetActive (pressed);
            }
        }
        foreach (GameObject g in disableOnPress) {
            if (g != null) {
                g.SetActive (!pressed);
            }
        }
    }

	public override void OnPointerDown(PointerEventData eventData)
	{
        if (interactable) {
            SetPressed (true);
        }
		base.OnPointerDown (eventData);
	}

	public override void OnPointerExit(PointerEventData eventData)
	{
        // Leaving the button resets the look only on a frame where Input.anyKeyDown is true.
        if (interactable && Input.anyKeyDown) {
            SetPressed (false);
        }
		base.OnPointerExit (eventData);
	}

	public override void OnPointerUp(PointerEventData eventData)
	{
        if (interactable) {
            SetPressed (false);
        }
		base.OnPointerUp (eventData);
	}
}
