/*
 * Sets a RectTransform's scale and world position offset at Start. It picks tablet or normal
 * values from DevicePolicy.IsIpad.
 */
using UnityEngine;
using UnityEngine.UI;

public class Scaler : MonoBehaviour {
   public Vector3 NormalScale = Vector3.one;
   public Vector3 TabletScale = Vector3.one;
   public Vector3 NormalPositionOffset = Vector3.zero;
   public Vector3 TabletPositionOffset = Vector3.zero;
   public bool RenderOnUpdate;

   private Vector3 originalPosition;

   private bool isScaled = false;

   void Start(){
      doScale();
   }

   private void doScale(){
      RectTransform rt = this.gameObject.GetComponent<RectTransform>();
      rt.localScale = DevicePolicy.IsIpad ? TabletScale : NormalScale;

      // The original position is captured only on the first run, so later runs offset from it
      // instead of stacking offsets.
      if (!isScaled){
         isScaled = true;
         originalPosition = rt.position;
      }
      // only apply normal position offset if NOT an ipad
      Vector3 posOffset = DevicePolicy.IsIpad ? TabletPositionOffset : NormalPositionOffset;
      rt.position = originalPosition + posOffset;
   }
}
