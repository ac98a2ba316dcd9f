/*
 * On leaving its state, deactivates this GameObject if it is itself active.
 */
using UnityEngine;

public class ShowOnce : StateBehaviour {

   public override void Exit() {
      if (this.gameObject.activeSelf) {
         this.gameObject.SetActive(false);
      }
   }
}
