/*
 * Offer screen that starts its texts and buttons faded and hides empty labels. It then waits for
 * the model's cached offer details before writing the monthly price and fading everything in. Each
 * button gets a purchase-success listener that shows a confirmation overlay once and dismisses the
 * intro; the overlay's second action removes all success listeners. Purchase buys the campaign
 * product named in the remote monetization settings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Peldevio;
using Peldevio.Monetization;
using Peldevio.Monetization.Internal;

using Modules.Config;

public class IntroScreenWithPurchaseButton : IntroScreen
{
    [SerializeField]
    private Text header;
    [SerializeField]
    private Text subheader;
    [SerializeField]
    private Text body;
    [SerializeField]
    private Text helper;
    [SerializeField]
    private Text button;
    [SerializeField]
    private Text price;

    [SerializeField]
    private MaskableGraphic[] fadeableElements;

    /// <summary>
    /// Same key the other intro screens use, so setting it here makes them treat later enables as
    /// returning visits.
    /// </summary>
    private static readonly string firstTimeKey = "SeenFirstTimeIntro";

    /// <summary>
    /// Keeps a second success event from opening another overlay while one is showing.
    /// </summary>
    private bool showingSuccessOverlay = false;

    private void OnEnable()
	{
        foreach (MaskableGraphic element in fadeableElements)
        {
            // Starts elements near-transparent so CrossFadeAlpha later fades them in from 0.1.
            element.canvasRenderer.SetAlpha(0.1f);
        }


        // check if it's the first time this popup is used in the app
        if (!PlayerPrefs.HasKey(firstTimeKey))
		{
			PlayerPrefs.SetInt(firstTimeKey, 1);
			PlayerPrefs.Save();
		}

		// don't show those texts if we didn't set something
		if (header != null && string.IsNullOrEmpty(header.text))
		{
			header.gameObject.SetActive(false);
		}
		if (subheader != null && string.IsNullOrEmpty(subheader.text))
		{
			subheader.gameObject.SetActive(false);
		}
		if (helper != null && string.IsNullOrEmpty(helper.text))
		{
			helper.gameObject.SetActive(false);
		}
		if (body != null && string.IsNullOrEmpty(body.text))
		{
			body.gameObject.SetActive(false);
		}
        if (price != null && string.IsNullOrEmpty(price.text))
		{
			price.gameObject.SetActive(false);
		}

        StartCoroutine(LoadCachedPurchaseScreenInfo());
	}

    public IEnumerator LoadCachedPurchaseScreenInfo()
	{
		// Polls every frame until Initialize has set the model and its config cache is filled,
		// which may not happen until purchasing comes online.
		while (Model == null || Model.GetConfigs() == null)
		{
            Debug.Log("Waiting for the Configs");
			yield return null;
		}

		IntroModel.IntroScreenConfig config = Model.GetConfigs() ;
		// A cached Monthly of 2.50USD gives a line that starts with *2.50USD/month after.
		price.text = "" + "*" + config.Monthly + "/month after, billed anually";

		foreach (MaskableGraphic element in fadeableElements)
		{
			element.CrossFadeAlpha(1, 0.5f, true);
			Button button = element.gameObject.GetComponent<Button>();

			// Only elements with a Button become interactable, and each one adds its own success
			// listener.
			if (button != null)
			{
				button.interactable = true;
			
				PurchasingManager.OnPurchaseProcessingSucceeded.AddListener((IPurchase purchase, IProduct product) => {
					if (showingSuccessOverlay == false)
					{
						OverlayController.Instance.ShowOverlay(OverlayType.Standard, "purchase succeeded", "YOU'RE IN!",
						   								      "Wellcome to your free trial, go on and start playing!",
															  string.Empty, "OK", string.Empty, true, null, null,
															  () =>
						{
                            showingSuccessOverlay = false;
							OverlayController.Instance.Dismiss();
						}, 
						() => // Dismisses just the window, this is directed to the window as it is aware of the subscription status and can handle consequent actions                        
						{
							// Clears every listener on the shared success event, including ones
							// added by other objects.
							if (PurchasingManager.OnPurchaseProcessingSucceeded != null)
							{
								PurchasingManager.OnPurchaseProcessingSucceeded.RemoveAllListeners();
							}
                            showingSuccessOverlay = false;
							OverlayController.Instance.Dismiss();
						});

						// Set after showing the overlay and before dismissing the intro, so
						// success events that arrive meanwhile do nothing.
						showingSuccessOverlay = true;

                        Debug.Log("Invoking the event callback for dismissing the IntroWindow");
						UserDismiss();
					}
				});
			}
		}
	}

    public void Purchase(PurchaseWindowContext context = null)
    {
		// Context defaults to null and is passed to the model along with the campaign product id.
		Model.Purchase(AppConfig.MonetizationOption.IntroScreenConfig.CampaignPurchase, context);
    }
}
