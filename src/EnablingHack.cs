/*
 * Every time the object is enabled, waits one second of scaled time and then invokes
 * delayedOnEnable; disabling the object before then stops the wait, and the event is not raised.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EnablingHack : MonoBehaviour
{
    //Add Reference to DelayedOnEnable that will be launched after the gameObject awakes
    public UnityEvent delayedOnEnable;

    public void OnEnable()
    {
        Debug.Log("This Happens");
        StartCoroutine("WaitForLaunch");
    }

    IEnumerator WaitForLaunch()
    {
        yield return new WaitForSeconds(1.0f);
        delayedOnEnable.Invoke();
    }
}
