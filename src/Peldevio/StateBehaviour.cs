/*
 * Turns Unity enable and disable into paired Enter and Exit calls that begin only after Start.
 * Unity calls OnEnable before Start, so the first Enter waits for Start's own OnEnable call.
 * isUpdating keeps Enter and Exit alternating, and Exit is skipped while the application quits.
 */
using UnityEngine;

namespace Peldevio {
  public class StateBehaviour : BasicBehaviour {
    private bool isStarted;
    private bool isUpdating;
    private bool isApplicationQuitting;

    public bool IsUpdating {
      get { return this.isUpdating; }
    }

    public virtual void Enter() { }
    public virtual void Exit() { }

    protected virtual void Start () {
      this.isStarted = true;
      OnEnable ();
    }

    protected virtual void OnEnable () {
      if (this.isStarted && !this.isUpdating) {
        this.isUpdating = true;
        Enter ();
      }
    }

    protected virtual void OnDisable () {
      if (this.isStarted && this.isUpdating && !this.isApplicationQuitting) {
        this.isUpdating = false;
        Exit ();
      }
    }

    /// <summary>
    /// Unity sends this before the quit-time OnDisable calls, which is what lets OnDisable skip
    /// Exit.
    /// </summary>
    private void OnApplicationQuit () {
      this.isApplicationQuitting = true;
    }
  }
}
