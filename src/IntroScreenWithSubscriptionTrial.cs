/*
 * Trial offer screen that fills its labels on each enable. It shows a first-visit header if no
 * intro screen has set the shared key yet, and a welcome-back header afterwards, then hides any
 * label left empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class IntroScreenWithSubscriptionTrial : IntroScreen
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

	/// <summary>
	/// Same key as the other intro screens, so whichever screen runs first decides which header
	/// this one shows.
	/// </summary>
	private static readonly string firstTimeKey = "SeenFirstTimeIntro";

    private void OnEnable()
	{
        // check if it's the first time this popup is used in the app
        if (!PlayerPrefs.HasKey(firstTimeKey))
		{
			header.text = "YOUR GUITAR JOURNEY STARTS NOW";
			subheader.text = string.Empty;
			body.text = "Explore the learning path and get full access to hundreds of songs. Experience all the advantages our membership has to offer, with no commitments.";
			helper.text = "CANCEL TRIAL ANYTIME";
			button.text = "Try free for 7 days";
			price.text = string.Empty;
			
			// Writing the key here makes every later enable take the welcome-back branch.
			PlayerPrefs.SetInt(firstTimeKey, 1);
			PlayerPrefs.Save();
		}
		else
		{
			header.text = "WELLCOME BACK";
			subheader.text = string.Empty;
			body.text = "Explore the learning path and get full access to hundreds of songs. Experience all the advantages our membership has to offer, with no commitments.";
			helper.text = "CANCEL TRIAL ANYTIME";
			button.text = "Try free for 7 days";
			price.text = string.Empty;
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
	}
}
