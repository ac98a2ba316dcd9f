/*
 * While enabled, schedules a backend sync through GuitarDiaryManager 600 seconds after enabling
 * and every 900 seconds after that. When DevicePolicy asks to limit processing, the sync waits
 * until it reports that processing is safe.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SyncManager: MonoBehaviour
{
    public SyncManager () {}

    void Start () {
    }

    void OnEnable() {
        InvokeRepeating("SyncBackend", 600f, 900f);
    }

    void OnDisable() {
        CancelInvoke("SyncBackend");
    }

    public void SyncBackend() {
        if (DevicePolicy.ShouldLimitProcessing) {
            StartCoroutine(SyncBackendAfterPlayback());
        } else {
            PerformSyncBackend();
        }
    }

    private void PerformSyncBackend() {
        GuitarDiaryManager.Instance().SyncBackend();
    }

    private IEnumerator SyncBackendAfterPlayback() {
        while (true) {
            if (DevicePolicy.IsNowSafeToProcess) {
                PerformSyncBackend();
                yield break;
            } else {
                // Polls again after about 7.3 seconds until processing is allowed.
                yield return new WaitForSeconds(7.317f);
            }
        }
    }
}
