/*
 * Presents a partner subscription offer tied to the entered guitar code, optionally with a branded
 * logo and background, then starts the purchase and reacts to its outcome. Open fills in the texts
 * and branding and activates the view. OnEnable subscribes to PurchasingManager's success and
 * failure events, and OnDisable removes those listeners and clears the branded sprites. OkPressed
 * hides the content behind a processing text and buys the code's product, and the event handlers
 * then either close the view and open the congratulations screen or restore the content. Each user
 * action is tracked as a "partner_branding" analytics event that carries the issuer and the code.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using Peldevio.Remoting;
using Peldevio.Monetization;

using Peldevio.Remoting.Analytics;
using Debug = UnityEngine.Debug;

public class SubscribeView : MonoBehaviour
{
    public const string PartnerBrandingEventName = "partner_branding";
    public const string PartnerBrandingEventSource = "code_activation_form";
    public GameObject guitarCodePopup;
    public Text titleText;
    public Text mainText;
    public Text priceText;
    public GameObject brandedLogo;
    public GameObject brandedBackground;
    public Congratulations congratulationsView;
    public GameObject content;
    public GameObject processingText;
    public GuitarCodeBranding guitarCodeBranding;

    /// <summary>
    /// The GameObject is activated last, and that activation runs OnEnable, which subscribes to the
    /// purchase events.
    /// </summary>
    public void Open( string title, string mainCopy)
    {
        mainText.text = mainCopy;
        titleText.text = title;

        AppSettings.GetCodeProductForCode(GuitarCodeManager.GuitarCodeCode);

        if (BrandingManager.IsOnBrandedGuitarCodePeriod)
        {
            Debug.Log("Adding guitar branding");

            // Each property read starts another download and returns the sprite cached so far, so
            // the image assigned here comes from an earlier download. If nothing is cached, the
            // object is hidden.
            if (guitarCodeBranding.CongratulationsLogo != null)
            {
                brandedLogo.GetComponent<Image>().sprite = guitarCodeBranding.CongratulationsLogo;
                brandedLogo.SetActive(true);
            }
            else
            {
                brandedLogo.SetActive(false);
            }

            if (guitarCodeBranding.CongratulationsBackground != null)
            {
                brandedBackground.GetComponent<Image>().sprite = guitarCodeBranding.CongratulationsBackground;
                brandedBackground.SetActive(true);
            }
            else
            {
                brandedBackground.SetActive(false);
            }

            // Also has the master branding manager reload specifications for the code issuer
            // reported by GuitarDiaryManager.
            guitarCodeBranding.BrandingUpdated();
        }
        else
        {
            Debug.Log("NOT Adding guitar branding");
            brandedLogo.SetActive(false);
            brandedBackground.SetActive(false);
        }

        this.gameObject.SetActive(true);
    }

    private void OnEnable()
    {
        PurchasingManager.OnPurchaseProcessingSucceeded.AddListener(OnPurchaseSucceeded);
        PurchasingManager.OnPurchaseProcessingFailed.AddListener(OnPurchaseFailed);
    }

    /// <summary>
    /// Removing the listeners here means a hidden view no longer reacts to purchase results.
    /// </summary>
    private void OnDisable()
    {
            PurchasingManager.OnPurchaseProcessingSucceeded.RemoveListener(OnPurchaseSucceeded);
            PurchasingManager.OnPurchaseProcessingFailed.RemoveListener(OnPurchaseFailed);

            brandedLogo.GetComponent<Image>().sprite = null;
            brandedLogo.SetActive(false);

            brandedBackground.GetComponent<Image>().sprite = null;
            brandedBackground.SetActive(false);
    }

    public void CancelPressed()
    {
        RemotingManager.Analytics.Track(PartnerBrandingEventName, new Dictionary<string, object>
        {
            { "source", PartnerBrandingEventSource },
            { "action", "subscription_offer_rejected" },
            { "partner_id", GuitarCodeManager.GuitarCodeIssuer },
            { "partner_code", GuitarCodeManager.GuitarCodeCode }
        });

        OverlayController.Instance.ShowOverlay(
           OverlayType.Standard,
           "subscribe_cancel_popup",
           string.Empty,
           LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_rejectOfferVerification", "Are you sure you don't want this exclusive offer? You can always use the code again later if you change your mind."),
           string.Empty,
           LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_GetOffer", "Get the offer"),
           LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_PassOffer", "I'll pass"),
           false, null, null, null,
           delegate
           {
               RemotingManager.Analytics.Track(PartnerBrandingEventName, new Dictionary<string, object>
               {
                   { "source", PartnerBrandingEventSource },
                   { "action", "reconsider_subscription_offer" },
                   { "partner_id", GuitarCodeManager.GuitarCodeIssuer },
                   { "partner_code", GuitarCodeManager.GuitarCodeCode }
               });

               OverlayController.Instance.Dismiss();
           },
            delegate
           {
               // A confirmed rejection logs two events: the rejection itself and the cancelled
               // code activation.
               RemotingManager.Analytics.Track(PartnerBrandingEventName, new Dictionary<string, object>
               {
                   { "source", PartnerBrandingEventSource },
                   { "action", "subscription_offer_rejection_confirmed" },
                   { "partner_id", GuitarCodeManager.GuitarCodeIssuer },
                   { "partner_code", GuitarCodeManager.GuitarCodeCode }
               });

               RemotingManager.Analytics.Track(PartnerBrandingEventName, new Dictionary<string, object>
               {
                   { "source", PartnerBrandingEventSource },
                   { "action", "code_activation_cancelled" },
                   { "cancel_reason", "rejected_subscription_offer" },
                   { "partner_id", GuitarCodeManager.GuitarCodeIssuer },
                   { "partner_code", GuitarCodeManager.GuitarCodeCode }
               });

               // Both values are cleared before UpdateBranding, so the issuer now differs from the
               // cached one and the sprites are dropped. BrandingUpdated then reloads
               // specifications.
               GuitarCodeManager.GuitarCodeIssuer = string.Empty;
               GuitarCodeManager.GuitarCodeCode = string.Empty;
               guitarCodeBranding.UpdateBranding();
               guitarCodeBranding.BrandingUpdated();
               guitarCodePopup.SetActive(false);
               OverlayController.Instance.Dismiss();
           }, null, null, null);
    }

    /// <summary>
    /// The content stays hidden and the processing text stays shown until a success or failure
    /// event arrives.
    /// </summary>
    public void OkPressed()
    {
        content.SetActive(false);
        processingText.SetActive(true);

        RemotingManager.Analytics.Track(PartnerBrandingEventName, new Dictionary<string, object>
        {
            { "source", PartnerBrandingEventSource },
            { "action", "subscription_offer_accepted" },
            { "partner_id", GuitarCodeManager.GuitarCodeIssuer },
            { "partner_code", GuitarCodeManager.GuitarCodeCode }
        });

        // Buys the Google product id of the code's product. The outcome comes back through
        // OnPurchaseSucceeded or OnPurchaseFailed.
        PurchasingManager.Purchase(AppSettings.GetCodeProductForCode(GuitarCodeManager.GuitarCodeCode).productIdGoogle);
    }

    private void OnPurchaseSucceeded(Peldevio.Monetization.Internal.IPurchase purchase, IProduct product)
    {
        PurchaseSucceeded();
    }

    private void OnPurchaseFailed(IProduct product, PurchasingError error)
    {
        // The cast reuses the error's numeric value as a PurchaseFailureReason.
        PurchaseFailed((PurchaseFailureReason)error);
    }

    /// <summary>
    /// The view and the code popup both close before the congratulations view opens with the
    /// product's free trial period.
    /// </summary>
    public void PurchaseSucceeded()
    {
        this.gameObject.SetActive(false);
        guitarCodePopup.SetActive(false);

        var product = AppSettings.GetCodeProductForCode(GuitarCodeManager.GuitarCodeCode);

        congratulationsView.OpenForSubscribeCongrats(product.freeTrialPeriod);

        RemotingManager.Analytics.Track(PartnerBrandingEventName, new Dictionary<string, object>
        {
            { "source", PartnerBrandingEventSource },
            { "action", "purchase_succeeded" },
            { "partner_id", GuitarCodeManager.GuitarCodeIssuer },
            { "partner_code", GuitarCodeManager.GuitarCodeCode }
        });
    }

    /// <summary>
    /// Shows the offer content again so the user can retry. The reason name is logged in underscore
    /// case.
    /// </summary>
    public void PurchaseFailed(PurchaseFailureReason reason)
    {
        content.SetActive(true);
        processingText.SetActive(false);

        RemotingManager.Analytics.Track(PartnerBrandingEventName, new Dictionary<string, object>
        {
            { "source", PartnerBrandingEventSource },
            { "action", "purchase_failed" },
            { "partner_id", GuitarCodeManager.GuitarCodeIssuer },
            { "partner_code", GuitarCodeManager.GuitarCodeCode },
            { "failure_reason", reason.ToString().ToUnderscoreCase() }
        });
    }

    /// <summary>
    /// Shows an overlay with the Android billing terms whose only button, OK, dismisses it.
    /// </summary>
    public void BillingDetailsPressed()
    {
        OverlayController.Instance.ShowOverlay(
          OverlayType.Standard,
          "subscribe_billing_popup",
          string.Empty,
          LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_BillingDetailsAndroid", "Subscription automatically renews unless auto-renew is turned off at least 24-hours before the end of the current period. Account will be charged for renewal within 24-hours prior to the end of the current period with the same price as the initial period. It's possible to manage the subscription from your Play account."),
          string.Empty,
          "OK",
          string.Empty,
          false, null, null, null,
          delegate
          {
              OverlayController.Instance.Dismiss();
          }, null, null, null, null);
    }
}
