/*
 * Fills the congratulations dialog's title and body for either an activated code or a started
 * trial, using localized terms with English fallbacks, and then activates the dialog. During the
 * branded period it shows the branding logo and background only when their sprites exist, and
 * hides each one otherwise. OnDisable clears both sprites and hides them, so each opening starts
 * without branding.
 */
using UnityEngine;
using UnityEngine.UI;
using Firebase.Auth;

public class Congratulations : MonoBehaviour
{
    public Text congratzLabelTitle;
    public Text congratzLabelBody;

    public GameObject brandedLogo;
    public GameObject brandedBackground;

    public GuitarCodeBranding guitarCodeBranding;

    public void OpenForGuitarCodeCongrats()
    {
        // Discount codes get a fixed message; otherwise the text depends on how much access time
        // remains.
        if (GuitarCodeManager.CanUseDiscountPrices)
        {
            congratzLabelTitle.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_Congratulations_DiscountTitle", "Thank you for entering\nyour discount code.");
            congratzLabelBody.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_Congratulations_DiscountDescription", "You now have access to\ndiscounted subscription prices.\nEnjoy!");

            if (BrandingManager.IsOnBrandedGuitarCodePeriod)
            {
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

                guitarCodeBranding.BrandingUpdated();
            }
            else
            {
                brandedLogo.SetActive(false);
                brandedBackground.SetActive(false);
            }
        }
        else
        {			
            string days = "1 month";
            // Remaining days below 1E-6, including zero or negative, take the premium-code branch
            // with fixed English text. Larger values are shown in minutes under one day, in days
            // below 29.99, and in months from there.
            float premiumDays = AccessManager.DaysToExpiration;
            Debug.Log("Premium days = " + premiumDays);

			// free premium
			if (premiumDays >= 1E-6)
			{
                if (premiumDays < 1.0)
                {
                    // Example: 0.5 days gives 720 minutes; the added 0.5 rounds to nearest, so
                    // 0.0007 days (1.008 minutes) shows as 1 minute with the singular term.
                    int min = (int)(premiumDays * 24.0 * 60.0 + 0.5); // +0.5 for rounding

                    days = "" + min + " " + ((min == 1) ? LocalizationFromScriptUtil.TryGetLocalizationForTerm("Time_Minute", "minute") : LocalizationFromScriptUtil.TryGetLocalizationForTerm("Time_Minute_Plural", "minutes"));
                }
                else if (premiumDays < 29.99)
                {
                    // Example: 7.6 days rounds to 8 days; 1.2 rounds to 1 and takes the singular
                    // term.
                    int day = (int)(premiumDays + 0.5); // +0.5 for rounding
                    days = "" + day + " " + ((day == 1) ? LocalizationFromScriptUtil.TryGetLocalizationForTerm("Time_Day", "day") : LocalizationFromScriptUtil.TryGetLocalizationForTerm("Time_Day_Plural", "days"));
                }
                else
                {
    				// Example: 45 days gives 45/30 + 0.5 = 2 months; 29.995 days gives 1 month.
    				int month = (int)(premiumDays / 30.0 + 0.5); // +0.5 for rounding
                    days = "" + month + " " + ((month == 1) ? LocalizationFromScriptUtil.TryGetLocalizationForTerm("Time_Month", "month") : LocalizationFromScriptUtil.TryGetLocalizationForTerm("Time_Month_Plural", "months"));
                }

                congratzLabelTitle.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_Congratulations_Title", "Congratulations on your complimentary subscription!");
                // Replace fills a <duration> placeholder in the localized text; the English
                // fallback already contains the duration.
                congratzLabelBody.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_Congratulations_Description", "Enjoy your complimentary Full Access subscription and get access to all songs and lyrics for " + days + ".").Replace("<duration>", "" + days + "");
            }
			else // premium code
			{
				congratzLabelTitle.text = "Great, your code has been activated!";
				congratzLabelBody.text = "Rock on!"; 

			}
            if (BrandingManager.IsOnBrandedGuitarCodePeriod)
            {
                Debug.Log("Adding guitar branding");
                // Here BrandingUpdated runs before the sprites are read, whereas the discount
                // branch calls it after assigning them.
                guitarCodeBranding.BrandingUpdated();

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
            }
            else
            {
                Debug.Log("NOT Adding guitar branding");
                brandedLogo.SetActive(false);
                brandedBackground.SetActive(false);
            }

		}

		// Reached on every path, so the dialog opens once its text is set.
		gameObject.SetActive (true);
	}

    public void OpenForSubscribeCongrats(int trialPeriod)
    {
		congratzLabelTitle.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_Congratulations_TrialTitle", "AWESOME!");
		// Same placeholder approach as above, with <trialPeriod> replaced by the day count.
		congratzLabelBody.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("GuitarCode_Congratulations_TrialDescription", "Enjoy your complimentary Full Access to all songs and lyrics for " + trialPeriod + " days").Replace("<trialPeriod>", "" + trialPeriod + "");

        // There is no branch for the unbranded case; the objects keep their current state, which
        // OnDisable leaves inactive after any earlier showing.
        if (BrandingManager.IsOnBrandedGuitarCodePeriod)
        {
            Debug.Log("Adding guitar branding");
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
        }

		gameObject.SetActive (true);
    }

    /// <summary>
    /// Runs whenever the dialog is hidden, so a later opening outside the branded period shows no
    /// stale logo or background.
    /// </summary>
    void OnDisable()
    {
        // Clean up
        brandedLogo.GetComponent<Image>().sprite = null;
        brandedLogo.SetActive(false);
        brandedBackground.GetComponent<Image>().sprite = null;
        brandedBackground.SetActive(false);
    }
}
