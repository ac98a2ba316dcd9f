/*
 * Shared helpers: a logger that writes only in debug builds, three ways to clone a GameObject
 * under a parent, and path builders for the streaming assets and persistent data folders.
 */
using UnityEngine;
using System.IO;

public static class GlobalUtils
{

    public static void DLog(object message)
    {
        // Release builds skip the log, but the caller has still built the message before the call.
        if (Debug.isDebugBuild)
        {
            Debug.Log(message);
        }
    }

    public static GameObject InstantiateChild(GameObject original, GameObject parent)
    {
        GameObject child = (GameObject)Object.Instantiate(original);
        // Setting transform.parent keeps the world pose, so the local values are copied from the
        // original afterwards. The clone then sits under the new parent as the original sat under
        // its own.
        child.transform.parent = parent.transform;
        child.transform.localPosition = original.transform.localPosition;
        child.transform.localRotation = original.transform.localRotation;
        child.transform.localScale = original.transform.localScale;
        return child;
    }

    public static GameObject InstantiateChild(GameObject original, GameObject parent, Vector3 pos, Quaternion rot, Vector3 sc)
    {
        GameObject child = (GameObject)Object.Instantiate(original);
        child.transform.parent = parent.transform;
        child.transform.localPosition = pos;
        child.transform.localRotation = rot;
        child.transform.localScale = sc;
        return child;
    }

    /// <summary>
    /// Scale is multiplied per axis: original (2,2,2) with byScale (1,0.5,1) gives (2,1,2).
    /// </summary>
    public static GameObject InstantiateChild(GameObject original, GameObject parent, Vector3 localPos, Vector3 byScale)
    {
        GameObject child = (GameObject)Object.Instantiate(original);
        child.transform.parent = parent.transform;
        child.transform.localPosition = localPos;
        child.transform.localRotation = original.transform.localRotation;
        child.transform.localScale = Vector3.Scale(original.transform.localScale, byScale);
        return child;
    }

    /// <summary>
    /// With the default empty subpath, Path.Combine returns the base folder unchanged.
    /// </summary>
    public static string AssetsDataPath(string subpath="")
    {
        // NOTE streaming assets is read-only on IOS devices - so store sf2 soundfonts in UserDataPath
        return Path.Combine(Application.streamingAssetsPath, subpath);
    }

    public static string UserDataPath(string subpath = "")
    {
        return Path.Combine(Application.persistentDataPath, subpath);
    }
}
