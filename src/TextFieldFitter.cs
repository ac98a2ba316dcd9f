using UnityEngine;
using UnityEngine.UI;

//script to manage paragraph text to be contained but not overrun by a content field
[RequireComponent(typeof(ContentSizeFitter))]
[RequireComponent(typeof(RectTransform))]
public class TextFieldFitter : MonoBehaviour {

    //base content field containing this text field
    public RectTransform rectToFit;

    //text area to be scaled
    public Text text;

    //rect of this object
    private RectTransform rect;

    private float ratio;

    //distance in normalized coordinates from bottom of the paragraph
    private int offset;

    //stablizing frame count
    private bool stabile;
    private int frameHack;

    //initialization method receiving text, and placing it in a field of a certain width
    public void Initialize(string content, int offset, RectTransform field)
    {
        stabile = false;
        frameHack = 0;
        this.offset = offset;
        text.text = content;
        rectToFit = field;
        rect = GetComponent<RectTransform>();
    }

    void Update()
    {
        //apply it manually here because the normal way of doing it as detailed here:
        //http://stackoverflow.com/questions/35994849/can-i-resize-localized-text-field/36492233#comment105691405_36492233

        //the change to scale/position may take a couple frames to take effect
        //so do this while not stabilized (frame 10)
        if(!stabile)
        {
            ratio = rectToFit.rect.width / rect.rect.width;
            rect.localScale = new Vector3(ratio, ratio, ratio);
            
            frameHack += 1;
            if(frameHack > 10)
            {
                stabile = true;
            }
        }

        //update position of this element
        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, offset * rect.rect.height * rect.localScale.y);
    }
}
