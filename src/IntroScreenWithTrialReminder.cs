/*
 * Trial reminder screen with two faces, chosen on enable. On the first visit it shows a welcome
 * with the four-day trial text and a go button, hides the buy button and sets the shared
 * first-visit key. On later visits it shows the days left in the trial or that it ended, a buy
 * button and a random practice tip, and hides the go button. Labels left empty are then hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using Modules.Config;

public class IntroScreenWithTrialReminder : IntroScreen
{
    [SerializeField]
    private Text header;
    [SerializeField]
    private Text subheader;
    [SerializeField]
    private Text body;
    [SerializeField]
    private Text reminder;

    [SerializeField]
    private Text buyButton;
    [SerializeField]
    private Text goButton;
    [SerializeField]
    private Text tip;

    /// <summary>
    /// Shared with the other intro screens; once any of them sets it, this screen opens in reminder
    /// mode.
    /// </summary>
    private static readonly string firstTimeKey = "SeenFirstTimeIntro";

    /// <summary>
    /// Pool for TipText; each returning visit shows one entry picked at random.
    /// </summary>
    private static readonly string[] tips = {
        "Spend time making sure you have everything right before you start memorizing and physically practising things.",
        "Spend most of your practice time working on the hard stuff, and save the fun stuff for outside your practice schedule times.",
        "Always start any new skill very slowly and be sure the movements are correct before trying to speed up.",
        "Most people can’t really concentrate for much longer, so work in 5-minute blocks.",
        "When you’re doing a particular exercise, make sure you are aware of the element you should have your attention focused on.",
        "Try to get a regular 5 days a week routine going, 15 minutes 5 days a week is much more effective than 2 hours once a week!",
        "It will help keep you motivated and you’ll see how much you’re practising and on what.",
        "Many times beginners just think about what they’re doing rather than listening and they worry about things they shouldn’t.",
        "Too much practice and not enough play and you’re likely to lose your way!",
        "The big goal is to practice until playing becomes instinctive, so you can get lost in music!"
    };

    private void OnEnable()
	{
        // check if it's the first time this popup is used in the app
        if (!PlayerPrefs.HasKey(firstTimeKey))
		{
			header.text = "YOUR GUITAR JOURNEY STARTS NOW";
			subheader.text = string.Empty;
            body.text = "Start exploring everything our membership has to offer.\nNo need to register\n\n" +
            "We have opened the Stage 1 of the learning path for you and you will also have access to the entire song collection for 4 days." +
            "\nEnjoy";
			reminder.text = string.Empty;
			goButton.text = "LET'S GO";
			tip.text = string.Empty;
			// Hides the label's parent, so the whole button disappears, not just its text.
			buyButton.transform.parent.gameObject.SetActive(false);
			
			PlayerPrefs.SetInt(firstTimeKey, 1);
			PlayerPrefs.Save();
		}
		else
		{
            // Days are rounded to the nearest whole number, halves to even: 2.6 shows 3 and 2.5
            // shows 2.
            reminder.text = AccessManager.IsOnFreeTrial ? "You have " + Mathf.RoundToInt(AccessManager.DaysToExpiration) + " days left in the free trial" : "Trial Ended";
            buyButton.text = "Join now";
            // Header and subheader are not set here, so on returning visits they keep the prefab's
            // own text.
            body.text = string.Empty;
			tip.text = TipText();
			goButton.transform.parent.gameObject.SetActive(false);
		}
        
		// don't show those texts if we didn't set something
		if (string.IsNullOrEmpty(header.text))
		{
			header.gameObject.SetActive(false);
		}
		if (string.IsNullOrEmpty(subheader.text))
		{
			subheader.gameObject.SetActive(false);
		}
		if (string.IsNullOrEmpty(body.text))
		{
			body.gameObject.SetActive(false);
		}
        if (string.IsNullOrEmpty(reminder.text))
		{
			reminder.gameObject.SetActive(false);
		}
        if (string.IsNullOrEmpty(tip.text))
		{
			// Unlike the other labels, the tip hides its parent, taking any frame around it too.
			tip.transform.parent.gameObject.SetActive(false);
		}
	}

    private string TipText()
	{
		// The integer Random.Range excludes its maximum, so any index from 0 to tips.Length - 1
		// can be picked.
		return tips[Random.Range(0, tips.Length)];
	}
}
