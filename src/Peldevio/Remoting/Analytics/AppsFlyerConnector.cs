/*
 * Starts the AppsFlyer SDK as a remoting service. Begin launches a coroutine that waits one frame,
 * configures the SDK with the serialized developer key, the build's debug flag and the bundle id,
 * then stores the AppsFlyer device id in Data and calls onComplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Peldevio.Remoting.Core;

namespace Peldevio.Remoting.Analytics {
    public class AppsFlyerConnector : BasicBehaviour, IRemotingService {
        [SerializeField]
        private string developerKey;
        
        private AppsFlyerData data;
        public AppsFlyerData Data {
            get {
                return data;
            }
        }

        public void Begin(Action onComplete, ErrorCallback onError) {
            Debug.Log("NI AppsFlyerConnector.Begin()");
            StartCoroutine(BeginInternal(onComplete, onError));
        }

        private IEnumerator BeginInternal(Action onComplete, ErrorCallback onError) {
            // Data stays null until this frame has passed and the setup below has run.
            yield return null;

            AppsFlyer.setAppsFlyerKey(developerKey);
            AppsFlyer.setIsDebug(Debug.isDebugBuild);
            AppsFlyer.setAppID(AppSettings.bundleId);
            // The second argument names the object that receives the SDK's callbacks.
            AppsFlyer.init(developerKey, "AppsFlyerTrackerCallbacks");

            data = new AppsFlyerData {
                appsFlyerId = AppsFlyer.getAppsFlyerId(),
            };

            if (onComplete != null) {
                onComplete();
            }
        }
    }
}
