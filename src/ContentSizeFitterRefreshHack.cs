/*
 * Turns a layout group off and on again at the end of the frame in which this is enabled, so that
 * it lays out content added during that frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ContentSizeFitterRefreshHack : MonoBehaviour
{
    public LayoutGroup groudToRefresh;
    public void OnEnable()
    {
        StartCoroutine("WaitForContent");
    }
    public IEnumerator WaitForContent()
    {
        yield return new WaitForEndOfFrame();
        groudToRefresh.enabled = false;
        groudToRefresh.enabled = true;
    }
}
