/*
 * Logs any URL passed to AppOpenedWithUrl; GetLaunchURL always returns null.
 */
using UnityEngine;

public class AppDelegateManager : MonoBehaviour
{

    public void AppOpenedWithUrl(string url)
    {
        Debug.Log("!!!!! App opened with url: " + url);
    }

    public static string GetLaunchURL()
    {
        return null;
    }
}
