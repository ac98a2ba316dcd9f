/*
 * List whose logical start is a movable head index; Head and Tail read around it, and enumerating
 * through a RotatableList reference starts at head and wraps. Enumerating through List<T> or
 * IEnumerable<T> uses the base order instead, because GetEnumerator hides rather than overrides.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Peldevio. Collection {
  public class RotatableList<T> : List<T> {
    private int head;

    public RotatableList() {

    }

    public T Head {
      get { return this[head]; }
      set { this[head] = value; }
    }

    public T Tail {
      // Tail is the element just before head, wrapping round: with three items and head 0 it is
      // index 2. On an empty list this throws.
      get { return this[(head > 0 ? head-1 : this.Count-1)]; }
      set { this[(head > 0 ? head-1 : this.Count-1)] = value; }
    }

    public void RotateRight() {
      // Example: with Count 3, head 2 wraps to 0.
      if (++this.head == this.Count) {
        this.head = 0;
      }
    }

    public void RotateLeft() {
      if (--this.head < 0) {
        this.head = this.Count - 1;
      }
    }

    public void Clear() {
      base.Clear();
      this.head = 0;
    }

    public new System.Collections.Generic.IEnumerator<T> GetEnumerator() {
      // [a,b,c] with head 1 yields b, c, a; an empty list yields nothing.
      int i = this.head;
      while (i < this.Count) {
        yield return base[i++];
        if (i == this.Count) {
          i = 0;
        }
        if (i == this.head) {
          break;
        }
      }
    }
  }
}
