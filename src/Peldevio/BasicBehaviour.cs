/*
 * Turns Unity's OnApplicationPause message into OnEnterBackground and OnEnterForeground hooks. A
 * hook fires only when the pause state actually changes, so repeated messages with the same value
 * are ignored.
 */
using UnityEngine;

namespace Peldevio {
  public abstract class BasicBehaviour : MonoBehaviour {

    private bool isPaused = false;

    protected virtual void OnApplicationPause(bool isPaused) {
      if (isPaused != this.isPaused) {
        this.isPaused = isPaused;
        if (isPaused) {
          this.OnEnterBackground();
        } else {
          this.OnEnterForeground();
        }
      }
    }

    protected virtual void OnEnterBackground() {

    }

    protected virtual void OnEnterForeground() {

    }
  }
}
