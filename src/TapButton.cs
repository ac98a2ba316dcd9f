using UnityEngine;
using UnityEngine.UI;

//used to highlight 'button' like UI elements
//used to track button events like press and release
public class TapButton : MonoBehaviour {
    
    //object to shift in color with the touch event
    public MaskableGraphic[] targetGraphic;
    
    //percentage of the base color that should become 'darker'
    //should be percent from 0-100, normalized it will be represented as 0.0-1.0
    //0 = no change in color
    //1 = maximum level of lightness(black)
    [Range(0, 1)]
    public float darkeningPercent;
    
    Color original;
    Color darkened;

    public void Start ()
    {
        original = targetGraphic[0].color;
        darkened = original - (darkeningPercent * Color.gray);
        darkened.a = original.a;
    }

    //called when a touch event begins
    public void Pressed()
    {
        foreach (MaskableGraphic mask in targetGraphic) {
            mask.color = darkened;
        }
    }

    //called then a touch event ends
    public void Released()
    {
        foreach (MaskableGraphic mask in targetGraphic)
        {
            mask.color = original;
        }
    }
}
