/*
 * Opens and closes a purchase offer in one of two modes. With no purchaseView it shows or hides
 * the fade background and window widgets; otherwise the navigation controller presents or
 * dismisses the view. While inTransition is set through InTransition, opens are refused and
 * tracked as blocked, and closes are ignored. Opening records the current view, and closing logs
 * the view to return to.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PurchaseModal : MonoBehaviour {

    public BasicPurchaseScreen purchaseWindow;
    public Peldevio.View purchaseView;
    public Peldevio.PresentNavigationController navController;
    public FadeableUIWidget backgroundFadeWidget;
    public HideableUIWidget purchaseWindowWidget;

    public bool inTransition = false;

    /// <summary>
    /// In widget mode this waits a frame, activates both widgets, waits another frame, then hides
    /// them at once so they start hidden.
    /// </summary>
    IEnumerator Start() {
        if (purchaseView == null) {
            yield return null;
            purchaseWindowWidget.gameObject.SetActive(true);
            backgroundFadeWidget.gameObject.SetActive(true);
            yield return null;
            purchaseWindowWidget.HideImmediate();
            backgroundFadeWidget.HideImmediate();
        }
    }

    public void OpenPurchaseModal(PurchaseWindowContext context) {
        if (!inTransition) {
            if (purchaseWindow != null){
                purchaseWindow.Context = context;
            }

            if(purchaseView == null) {
                backgroundFadeWidget.Show();
                purchaseWindowWidget.Show();
            } else {
                navController.PresentViewAnimated(purchaseView);
            }

            Peldevio.CurrentViewTracker.SetCurrent("purchase_offer", this.GetType().ToString(), false);
        } else {
            // triggerType 0 maps to call_to_action and any other value to impostor. A null context
            // gives not_available for both trigger fields.
            Dictionary<string, object> eventProperties = new Dictionary<string, object>(){
                {"purchase_type", "subscription"},
                {"action", "blocked"},
                {"reason", "no_network_connection"},
                {"trigger_type", context != null ? (context.triggerType == 0 ? "call_to_action" : "impostor") : "not_available"},
                {"trigger_source", context != null ? context.triggerSource : "not_available"}
            };
            Peldevio.Remoting.RemotingManager.Analytics.Track("purchase_offer", eventProperties);
        }
    }
	
    public void ClosePurchaseModal() {
        if (!inTransition) {
            if (purchaseView == null) {
                purchaseWindowWidget.Hide();
                backgroundFadeWidget.Hide();
            } else {
                navController.DismissViewAnimated(purchaseView);
            }
        
            Peldevio.CurrentViewTracker.LogViewToReturn();
        }
    }

    public void InTransition(bool active) {
        inTransition = active;
    }
}
