/*
 * On Start, it adds each listed object to the pass-through list of the shared FingersScript
 * instance.
 */
using UnityEngine;
using DigitalRubyShared;


public class PassGestureThrough : MonoBehaviour
{
    public GestureRecognizerComponentScriptBase baseComponent;
    public GameObject[] ObjectsToPassThrough;

    private void Start()
    {
        foreach (GameObject o in ObjectsToPassThrough)
        {
            FingersScript.Instance.PassThroughObjects.Add(o);
        }
    }
}
