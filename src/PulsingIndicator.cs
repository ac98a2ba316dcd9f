/*
 * Pulses an Image's alpha while it is enabled. EnableIndicator toggles the object and restarts the
 * pulse, and Awake applies enabledAtStart only if no call came first.
 */
using UnityEngine;
using UnityEngine.UI;

public class PulsingIndicator : MonoBehaviour {
   public Image indicator;
   public bool enabledAtStart;

   private bool pulsing = false;
   private bool requested = false;
   private Color cacheColor;

   private float elapsed = 0;

   void Awake() {
      cacheColor = indicator.color;
      if (!requested) EnableIndicator(enabledAtStart);
   }

   void LateUpdate() {
      if (pulsing) {
         elapsed += Time.deltaTime;
         // Alpha is 0.1 at t=0 and rises to 1.1 at t=π/1.5≈2.09 s. It repeats every 2π/1.5≈4.19 s.
         cacheColor.a = 0.1f + ((Mathf.Sin(1.5f * elapsed - Mathf.PI / 2) + 1) * 0.5f);
         indicator.color = cacheColor;
      }
   }

   public void EnableIndicator(bool enabled) {
      elapsed = 0;
      requested = true;
      this.gameObject.SetActive(enabled);
      pulsing = enabled;
   }
}
