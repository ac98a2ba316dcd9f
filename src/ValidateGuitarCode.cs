/*
 * Redeems a code typed into an input overlay. ValidateCode first rejects codes that local secure
 * storage marks as used, and certain long codes on incompatible devices. It then queries a Kii
 * bucket for an object whose code field matches. CheckVipCode reads that object's redemption
 * counters, grants either discount prices or timed premium access plus branding, writes the
 * updated counters back to Kii and sends an analytics event for the outcome. After a success it
 * polls once a second until the branding graphics load, 30 seconds pass or the issuer is one of
 * two named ones, then opens the subscribe view or the congratulations view.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using KiiCorp.Cloud.Storage;
using Peldevio.Remoting;
using Peldevio.Persistence;
using Peldevio.Remoting.Analytics;

public class ValidateGuitarCode : StateBehaviour
{
    public Congratulations congratzView;
    public SubscribeView subscribeView;
    public GuitarCodeBranding guitarCodeBranding;
    public UnityEvent OnBrandingChanged;

    /// <summary>
    /// Holds the code copied from the overlay input in ValidateCode, which later callbacks and
    /// analytics events reuse; it stays "unknown" until the first check.
    /// </summary>
    string checkingCode = "unknown";

    /// <summary>
    /// Stores the realtimeSinceStartup value at the moment polling starts; the 30-second fallback
    /// in CheckForBrandingGraphicsReadiness is measured from it.
    /// </summary>
    private float timeoutStartForDownload = 0f;
    /// <summary>
    /// CheckVipCode fills these three fields from the code object and Enter clears them. A trial
    /// code opens subscribeView with the stored title and text instead of the congratulations view.
    /// </summary>
    private bool subscriptionTrial = false;
    private string subscribeViewTitle;
    private string subscribeViewText;

    /// <summary>
    /// Static, so all instances share it. It is set false when KiiUser.CurrentUser is null and set
    /// true only in a login callback that reports no error.
    /// </summary>
    public static bool loggedInToKii = false;

    public const string PartnerBrandingEventName = "partner_branding";
    public const string PartnerBrandingEventSource = "code_activation_form";

    public override void Enter()
    {
        congratzView.gameObject.SetActive(false);
        subscribeView.gameObject.SetActive(false);
        // Cleared so trial settings from a previously redeemed code do not carry into this visit.
        subscriptionTrial = false;
        subscribeViewTitle = string.Empty;
        subscribeViewText = string.Empty;

        // Checking CurrentUser as well means a flag left true after the Kii session ended still
        // triggers a fresh login.
        if (KiiUser.CurrentUser == null)
            ValidateGuitarCode.loggedInToKii = false;
        
        if (!loggedInToKii)
        {
            Debug.Log("Kii login");
            // The login runs asynchronously and Enter returns first. If ValidateCode runs before
            // it completes, CurrentUser may still be null; the Bucket call then throws inside
            // ValidateCode's try block and its catch handles the exception.
            KiiLogin((KiiUser user, System.Exception e) =>
            {
                if (e != null)
                {
                    Debug.LogError(e);
                    return;
                }

                loggedInToKii = true;
            });
        }
    }

    private void KiiLogin(KiiUserCallback cb)
    {
        KiiUser.LogIn(AppSettings.Instance().kiiUsername_, AppSettings.Instance().kiiPassword_, cb);
    }

    /// <summary>
    /// A nonzero value stored under the code's own key means this device already redeemed the code,
    /// because CheckVipCode writes 1 there. For example, "JA1234567" (9 characters, starts with
    /// "JA") is refused when the binding reports an incompatible platform, while "JA123" (5
    /// characters) skips that check.
    /// </summary>
    bool IsLocallyValid(string code)
    {
        SecurePersistentValue<int> clientLocalStatus = new SecurePersistentValue<int>(code);
        if (clientLocalStatus.Value != 0)
            return false;

        if (code.Length > 6 
            && (code.StartsWith("JA", System.StringComparison.OrdinalIgnoreCase) 
                || code.StartsWith("F3", System.StringComparison.OrdinalIgnoreCase)))
        {
            if (!SolnetorBinding.IsCompatiblePlatform)
            {
                OverlayController.Instance.ShowError("This Android device does not support Solnetor. Your code was not redeemed. Please contact Solnetor support for more information.");
                return false;
            }
        }

        return true;
    }

    public void ValidateCode()
    {
        // The status text goes through ShowError, so the error slot doubles as a progress message;
        // later messages replace it.
        OverlayController.Instance.ShowError(LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_Checking code...", "Checking code..."));
        // Reads the text the user typed into the input overlay that ShowOverlay opened with
        // ValidateCode as a callback.
        checkingCode = OverlayController.Instance.InputString;

        Debug.Log("ValidateCode (" + checkingCode + ")");

        RemotingManager.Analytics
            .Track(PartnerBrandingEventName, new Dictionary<string, object>
            {
                { "source", PartnerBrandingEventSource },
                { "action", "code_activation_started" },
                { "partner_code", checkingCode }
            });

        // A local rejection is tracked with the same failure_reason, "invalid_code", as a missing
        // server record.
        if (!IsLocallyValid(checkingCode))
        {
            RemotingManager.Analytics
                .Track(PartnerBrandingEventName, new Dictionary<string, object>
                {
                    { "source", PartnerBrandingEventSource },
                    { "action", "code_activation_failed" },
                    { "failure_reason", "invalid_code" },
                    { "partner_code", checkingCode }
                });

            OverlayController.Instance.ShowError(LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_invalidOrUsedCode", "The code is invalid or it has already been used. Check the code."));
            return;
        }

        try
        {
            // The query matches on the "code" field. If several objects match, only result[0] is
            // used.
            KiiQuery query = new KiiQuery(KiiClause.Equals(codeField, checkingCode));
            KiiUser.CurrentUser.Bucket(AppSettings.Instance().kiiCodeBucket)
            .Query(query, delegate (KiiQueryResult<KiiObject> result, System.Exception e)
            {
                // An error, a null result and zero matches are all reported to the user as an
                // invalid or already-used code.
                if ((e != null) || (result == null) || (result.Count <= 0))
                {
                    Debug.Log("Error codes query: " + ((e != null) ? e.ToString() : "NULL"));

                    RemotingManager.Analytics
                        .Track(PartnerBrandingEventName, new Dictionary<string, object>
                        {
                            { "source", PartnerBrandingEventSource },
                            { "action", "code_activation_failed" },
                            { "failure_reason", "invalid_code" },
                            { "partner_code", checkingCode }
                        });

                    OverlayController.Instance.ShowError(LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_invalidOrUsedCode", "The code is invalid or it has already been used. Check the code."));
                    
                    Debug.LogWarning(e);
                }
                else
                {
                    CheckVipCode(result[0]);
                }
            });
        }
        catch (System.Exception e)
        {
            // Handles exceptions thrown while building or starting the query, such as a null
            // CurrentUser. These are tracked as "unable_to_validate_code" together with the
            // exception message.
            Debug.LogWarning("Query exception: " + e.Message);

            RemotingManager.Analytics
                .Track(PartnerBrandingEventName, new Dictionary<string, object>
                {
                    { "source", PartnerBrandingEventSource },
                    { "action", "code_activation_failed" },
                    { "failure_reason", "unable_to_validate_code" },
                    { "partner_code", checkingCode },
                    { "failure_error", e.Message }
                });

            OverlayController.Instance.ShowError(LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_couldntCheckCode", "Failed to check the code. Try again later."));
        }
    }

    /// <summary>
    /// Accepts float, double or int values. A value of any other type, for example the string "30",
    /// yields defValue.
    /// </summary>
    private double GetDoubleFromKiiObject(KiiObject obj, string key, double defValue)
    {
        double ret = defValue;
        if (obj[key].GetType() == typeof(float) || obj[key].GetType() == typeof(double))
        {
            ret = System.Convert.ToDouble(obj[key]);
        }
        else if (obj[key].GetType() == typeof(int))
        {
            ret = (int)obj[key];
        }
        return ret;
    }

    /// <summary>
    /// Sends the "code_already_used" analytics event and replaces the status text with the
    /// already-used message.
    /// </summary>
    void IndicateCodeHasBeenUsed()
    {
        RemotingManager.Analytics
            .Track(PartnerBrandingEventName, new Dictionary<string, object>
            {
                { "source", PartnerBrandingEventSource },
                { "action", "code_activation_failed" },
                { "failure_reason", "code_already_used" },
                { "partner_code", checkingCode }
            });

        Debug.Log("code already activated");
        OverlayController.Instance.ShowError(LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_codeAlreadyUsed", "The code has already been used. Check the code."));
    }

    /// <summary>
    /// These constants name fields stored in the Kii code objects; codeField is the field the query
    /// matches on.
    /// </summary>
    const string hasBeenRedeemed = "hasBeenRedeemed";
    const string vipDays = "days";
    const string multipleUsesLeft = "multipleUsesLeft";
    const string issuer = "issuer";
    const string brandingDays = "brandingDays";
    const string canUseDiscountPrices = "canUseDiscountPrices";
    const string codeBucket = "codes";
    const string codeField = "code";
    const string subscriptionTrialKey = "subscriptionTrial";
    const string subscriptionTitleKey = "subscribeViewTitle";
    const string subscriptionTextKey = "subscribeViewText";

    /// <summary>
    /// Returns true whenever the field exists, even when its value is zero, negative or non-numeric
    /// and no branding is enabled. CheckVipCode uses that result to decide whether the vipDays
    /// value also drives branding.
    /// </summary>
    bool CheckForBrandingDays(KiiObject obj)
    {
        if (obj.Has(brandingDays))
        {
            double brandingDaysNum = GetDoubleFromKiiObject(obj, brandingDays, 0d);
            if (brandingDaysNum > 0.0000000001)
            {
                Debug.Log("Setting as branded for " + brandingDaysNum + " days\n");
                BrandingManager.EnableBranding((float)brandingDaysNum);
            }
            return true;
        }
        return false;
    }

    bool CheckForDiscount(KiiObject obj)
    {
        if (obj.Has(canUseDiscountPrices))
        {
            // Only a string value equal to "yes", in any letter case, grants discount prices.
            string discountValue = obj[canUseDiscountPrices] as string;
            if (discountValue.Equals("yes", System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    void CheckVipCode(KiiObject result)
    {
        // A code object missing issuer, hasBeenRedeemed or days shows the generic failure message
        // and sends no analytics event.
        if (!result.Has(issuer) || !result.Has(hasBeenRedeemed) || !result.Has(vipDays))
        {
            OverlayController.Instance.ShowError(LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_couldntCheckCode", "Failed to check the code. Try again later."));
            return;
        }

        if (result.Has(subscriptionTrialKey))
        {
            // Only a stored value of exactly 1 marks the code as a subscription trial.
            subscriptionTrial = ((int)result[subscriptionTrialKey] == 1 );
            if (result.Has(subscriptionTitleKey))
            {
                subscribeViewTitle = (string) result[subscriptionTitleKey];
            }
            if (result.Has(subscriptionTextKey))
            {
                subscribeViewText = (string) result[subscriptionTextKey];
            }
        }


        // uses stays 0 when the field is absent, so such a code is valid only while
        // hasBeenRedeemed is 0 or less.
        int uses = 0;
        if (result.Has(multipleUsesLeft))
        {
            uses = (int)result[multipleUsesLeft];
        }

        int hasBeenRedeemedInt = (int)result[hasBeenRedeemed];
        bool validCode = false;
        // With uses left the code is valid whatever its redeemed flag says; otherwise it is valid
        // only while hasBeenRedeemed is 0 or less. Examples: uses 0 and redeemed 1 means already
        // used, while uses 2 and redeemed 1 means valid.
        if (uses > 0)
        {
            validCode = true;
        }
        else
        {
            validCode = hasBeenRedeemedInt <= 0;
        }
        
        if (!validCode)
        {
            IndicateCodeHasBeenUsed();
        }
        else
        {
            OverlayController.Instance.ShowError(LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_activatingContent", "Activating content..."));

            bool hasBrandingDays = CheckForBrandingDays(result);
            bool canUseDiscountPrices = CheckForDiscount(result);
            float redeemedDays = 0f;

            // Storing 1 makes IsLocallyValid refuse this code on this device next time. Trial
            // codes are not marked, so they can be entered again.
            if (!subscriptionTrial && !string.IsNullOrEmpty(checkingCode))
            {
                SecurePersistentValue<int> clientLocalStatus = new SecurePersistentValue<int>(checkingCode);
                clientLocalStatus.Value = 1;
            }

            GuitarCodeManager.GuitarCodeIssuer = result[issuer] as string;
            GuitarDiaryManager.Instance().SetCodeIssuer(GuitarCodeManager.GuitarCodeIssuer);
            GuitarCodeManager.GuitarCodeCode = checkingCode;

            Debug.Log("valid code");
            // One use is taken for this redemption and one more if the code was already flagged
            // redeemed. For example, uses 3 with redeemed 0 becomes 2 with redeemed 0. Uses 2 with
            // redeemed 1 becomes 0, so the code is flagged redeemed.
            if (uses > 0)
            {
                uses--;

                if (hasBeenRedeemedInt > 0)
                {
                    uses--;
                }
                
                if (uses <= 0)
                {
                    result[hasBeenRedeemed] = 1; // married
                }
                else
                {
                    result[hasBeenRedeemed] = 0; // NOT married
                }
                result[multipleUsesLeft] = uses;
            }
            else
            {
                result[hasBeenRedeemed] = 1; // married
            }

            // Discount codes grant discount pricing and skip the premium-days grant entirely, even
            // when days is positive.
            if (canUseDiscountPrices)
            {
                GuitarCodeManager.GrantAccessToDiscountPrices();
            }
            else
            {
                GuitarCodeManager.DenyAccessToDiscountPrices();

                double days = GetDoubleFromKiiObject(result, vipDays, 0d);
                // Zero, negative or tiny day counts grant nothing. When the code has no
                // brandingDays field, the premium length also sets how long branding lasts.
                if (days > 0.000000001)
                {
                    Debug.Log("REDEEMED " + days + " DAYS");
                    if (!hasBrandingDays)
                        BrandingManager.EnableBranding((float) days);

                    // The trial flags are set before EnablePremium, so redeemed days replace any
                    // running free trial and mark the free trial as used.
                    AccessManager.HasUsedGuitarCodeTrial = false;
                    AccessManager.IsOnFreeTrial = false;
                    AccessManager.HasUsedFreeTrial = true;
                    AccessManager.EnablePremium((float)days);
                    redeemedDays = (float)days;
                }
            }

            // Listeners are notified before the counters are saved, so the UI updates even if the
            // save later fails.
            OnBrandingChanged.Invoke();

            // The Kii session may have ended since Enter. In that case the save happens inside the
            // login callback, and if the login fails the error is logged and the updated counters
            // are not written.
            if (KiiUser.CurrentUser == null)
            {
                ValidateGuitarCode.loggedInToKii = false;
                KiiLogin((KiiUser user, System.Exception e) =>
                {
                    if (e != null)
                    {
                        Debug.LogError(e);
                        return;
                    }

                    ValidateGuitarCode.loggedInToKii = true;
UpdateCodeInKii(result);
                });
            }
            else
            {
                UpdateCodeInKii(result);
            }

            // The reward field is "subscription_discount" for discount codes, "premium_access"
            // when days were granted, and "none" otherwise.
            RemotingManager.Analytics
                .Track(PartnerBrandingEventName, new Dictionary<string, object>
                {
                    { "source", PartnerBrandingEventSource },
                    { "action", "code_activation_succeeded" },
                    { "accepted_code", checkingCode },
                    { "reward", canUseDiscountPrices ? "subscription_discount" : (redeemedDays > 0f ? "premium_access" : "none") },
                    { "premium_days", redeemedDays },
                    { "partner_id", GuitarCodeManager.GuitarCodeIssuer },
                    { "partner_code", GuitarCodeManager.GuitarCodeCode }
                });

            timeoutStartForDownload = Time.realtimeSinceStartup;
            // The first poll runs after 1 second and then repeats every second. The string must
            // match the method name, and CancelInvoke in that method uses the same string.
            InvokeRepeating("CheckForBrandingGraphicsReadiness", 1f, 1f);
        }
    }

    /// <summary>
    /// A failed save is only logged; grants already applied on this device remain in place.
    /// </summary>
    private void UpdateCodeInKii(KiiObject result)
    {
        result.SaveAllFields(true, (KiiObject updatedObj, System.Exception e) =>
        {
			if (e != null)
			{
				Debug.Log("Got error when saving code update: " + e.ToString());
				Debug.LogError(e);
			}
		});
    }

    public void CheckForBrandingGraphicsReadiness()
    {
        bool brandingReady = false;

        // Readiness has three sources: the timeout, both congratulations images loaded, or an
        // issuer that needs no graphics. Example: polling started at 100 s, so at 131 s the
        // difference is 31 and the views open without the graphics.
        if (Time.realtimeSinceStartup - timeoutStartForDownload > 30f)
        {
            brandingReady = true; // fall through if we could not download in 30 seconds
        }
        else if (guitarCodeBranding.HasLoadedCongratulationsLogo && guitarCodeBranding.HasLoadedCongratulationsBackground)
        {
            brandingReady = true;
        }
        else if (GuitarCodeManager.GuitarCodeIssuer == "Veltato" || GuitarCodeManager.GuitarCodeIssuer == "Mellevel")
        {
            brandingReady = true; 
        }

        if (brandingReady)
        {
            // Cancelling the repeat here means the views below are opened only once per
            // redemption.
            OverlayController.Instance.DismissError();
            CancelInvoke("CheckForBrandingGraphicsReadiness");
            OverlayController.Instance.Dismiss();

            if (subscriptionTrial)
            {
                subscribeView.Open(subscribeViewTitle, subscribeViewText);
            }
            else
            {
                congratzView.OpenForGuitarCodeCongrats();
            }

    		// For this one issuer, a new PersistentAudioSessionInstrumentConfiguration is given
    		// GuitarConfiguration.None.
    		if (GuitarCodeManager.GuitarCodeIssuer == "Solnetor")
    		{
	    		PersistentAudioSessionInstrumentConfiguration instrumentConfiguration = new PersistentAudioSessionInstrumentConfiguration();
	    		instrumentConfiguration.GuitarConfiguration = GuitarConfiguration.None;
    		}
        }
    }

    /// <summary>
    /// Opens the code-entry input overlay with ValidateCode as the final callback; ValidateCode
    /// reads OverlayController.InputString for the typed code. The other delegate deactivates this
    /// GameObject.
    /// </summary>
    public void ShowOverlay()
    {
        OverlayController.Instance.ShowOverlay(
            OverlayType.Input, 
            "guitarCode_validation_popup", 
            LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_Enter your code to activate content", "Have you received a code?").ToUpper(), 
            LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_activate description", "Codes unlock features that work in combination with our partners' products."), 
            LocalizationFromScriptUtil.TryGetLocalizationForTerm("Placeholder_Tap to enter code", "Tap to enter code"), 
            LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_ACTIVATE", "ACTIVATE"), 
            string.Empty, false, null, null,
            delegate()
            {
                this.gameObject.SetActive(false);
            },
            ValidateCode);
    }

}
