/*
 * Each frame, scales this object uniformly so its horizontal layout's preferred width matches the
 * frame width. When a reference is set, it also places this object just below that reference.
 */
using UnityEngine;
using UnityEngine.UI;

public class JustifiedTextFitter : MonoBehaviour
{

    public RectTransform frame;
    public RectTransform content;

    public RectTransform reference;



    float scale;

    void Update()
    {
        // Example: a frame 300 wide and a preferred width of 600 give a scale of 0.5.
        scale = frame.rect.width / GetComponent<HorizontalLayoutGroup>().preferredWidth;
        Debug.Log("frame is :" + frame.rect.width);

        Debug.Log("caontent is :" + GetComponent<HorizontalLayoutGroup>().preferredWidth);
        Debug.Log("scale is :" + scale);
        gameObject.GetComponent<RectTransform>().localScale = new Vector3(scale, scale, 1);

        if (reference != null)
        {
            gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -reference.rect.height * reference.localScale.x);
        }
    }
}
