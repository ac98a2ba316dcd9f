/*
 * Abstract behaviour base exposing a public onModelChanged UnityEvent for model listeners.
 */
using UnityEngine.Events;

namespace Peldevio {
  public abstract class BasicModelBehaviour : BasicBehaviour {
    public UnityEvent onModelChanged;
  }
}
