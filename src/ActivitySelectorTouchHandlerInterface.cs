using UnityEngine;


/* This component supplies the ActivitySelectorTouchHandler with its serialized
 *  references and sensitivity, and should be used when creating new Selector-based scenes.
 */ 
public class ActivitySelectorTouchHandlerInterface : MonoBehaviour
{

    [SerializeField]
    [Range (0,1)]
    private float sensitivity;

    [SerializeField]
    private ActivitySelectorCarouselView view;
    [SerializeField]
    private ActivitySelectorTouchHandler handler;
    [SerializeField]
    private RectTransform target;
    
    

    private void Start()
    {
        handler.Initialize(view, target, sensitivity);
    }
}
