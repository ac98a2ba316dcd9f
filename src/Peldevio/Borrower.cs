/*
 * Moves a transform under this object and later returns it to the parent it had when borrowed.
 */
using UnityEngine;

namespace Peldevio {
  public class Borrower : BasicBehaviour {
    /// <summary>
    /// Only one lender is remembered, so a second Borrow before Return overwrites the first parent.
    /// </summary>
    private Transform lender;

    public void Borrow(Transform transform) {
      this.lender = transform.parent;
      transform.SetParent (this.gameObject.transform, false);
    }

    public void Return(Transform transform) {
      transform.SetParent (this.lender, false);
      this.lender = null;
    }
  }
}
