/*
 * At start, makes baseComponent's gesture wait on every gesture in gesturesNeededToFail,
 * registering each as a recognizer that must fail first.
 */
using DigitalRubyShared;
using UnityEngine;
public class RequireGesturesToFail : MonoBehaviour
{
    public GestureRecognizerComponentScriptBase baseComponent;
    public GestureRecognizerComponentScriptBase[] gesturesNeededToFail;

    public void Start()
    {
        foreach (GestureRecognizerComponentScriptBase child in gesturesNeededToFail)
        {
            baseComponent.GestureBase.AddRequiredGestureRecognizerToFail(child.GestureBase);
        }
    }
}
