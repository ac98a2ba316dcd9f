/*
 * Adapts source-keyed callbacks: Add stores an argument and an action for a source and returns
 * Invoke as an Action<S>. Invoke looks up the source and calls that action with the stored
 * argument. Adding a source again replaces its entry, and invoking an unknown or removed source
 * throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;

namespace Peldevio {
  public class ActionAdapter<S, T> {
    private Dictionary<S, Target> sourceToTarget = new Dictionary<S, Target>();

    private struct Target {
      public T argument;
      public Action<T> action;
    }

    public ActionAdapter() {

    }

    public Action<S> Add(S source, T target, Action<T> action) {
      this.sourceToTarget[source] = new Target() {
        argument = target,
        action = action
      };
      return this.Invoke;
    }

    public Action<S> Remove(S source) {
      this.sourceToTarget.Remove(source);
      return this.Invoke;
    }

    private void Invoke(S source) {
      var t = this.sourceToTarget[source];
      t.action(t.argument);
    }
  }
}
