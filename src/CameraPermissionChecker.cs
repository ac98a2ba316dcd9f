/*
 * Holds fields only: the onCameraReady event and delegate, an overlay-shown flag, and cached 0.5 s
 * and 0.1 s waits for reuse.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;
using Peldevio;

public class CameraPermissionChecker : StateBehaviour
{
    public UnityEvent onCameraReady;

    public System.Action OnCameraReadyDelegate;
    readonly WaitForSeconds overlayInterval = new WaitForSeconds(0.5f);
    bool isOverlayShown;

    private readonly WaitForSeconds onCameraReadyDelay = new WaitForSeconds(0.1f);
}
