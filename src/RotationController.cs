/*
 * Enables both landscape autorotations at start; portrait autorotation follows the Inspector flag,
 * then any UpdateAutorotationSettings call.
 */
using UnityEngine;

public class RotationController : MonoBehaviour
{
    public bool enableAutorotationToPortrait;

    void Start()
    {
        Screen.autorotateToPortrait = enableAutorotationToPortrait;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
    }

    public void UpdateAutorotationSettings(bool portraitLock)
    {
        Screen.autorotateToPortrait = portraitLock;
    }
}
