/*
 * Slides its own rect rightward at 150 canvas units per second from a bottom-left anchor, and
 * jumps it back to the start after it has travelled the canvas width plus its own width.
 */
using UnityEngine;

public class Swiper : MonoBehaviour 
{
    public RectTransform screenCanvas;

    RectTransform rectTrans;


	// Use this for initialization
	void Start () 
    {
        rectTrans = GetComponent<RectTransform>();
        rectTrans.anchorMax = new Vector2(0,0);
        rectTrans.anchorMin = new Vector2(0,0);
        // With the pivot on its right edge, x 0 puts the rect just left of the anchor, so it
        // enters from the left and is fully past the right edge before it resets.
        rectTrans.pivot = new Vector2(1,0);
        rectTrans.anchoredPosition = new Vector2(0, 0);
        Debug.Log(Screen.width);
	}
	
	// Update is called once per frame
	void Update () 
    {
        if(rectTrans.anchoredPosition.x > screenCanvas.rect.width + rectTrans.rect.width)
        {
            rectTrans.anchoredPosition = new Vector2(0, 0);
        }


        rectTrans.anchoredPosition += new Vector2(150 * Time.deltaTime, 0);

	}
}
