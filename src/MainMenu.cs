/*
 * Drives the main menu's premium-dependent look and level display. SetupVIPUIElements switches
 * backgrounds, guitar sprite, VIP button and badges by premium and trial state; it runs on Start,
 * on every OnEnable and whenever PlayerProfile raises onPremiumStatusChanged. OnEnable also fills
 * the experience bar and level text from PlayerLevelManager, then schedules a delayed premium
 * refresh and the one-time skipped-tutorial prompt, which OnDisable cancels.
 */
using Peldevio.Remoting;
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    public GameObject infoWindow;

    public GameObject buttonVIP;

    public GameObject buttonRestore;

    public GameObject tutorialSkippedPrompt;

    public GameObject vipBg;

    public GameObject normBg;

    public GameObject vipBadge;

    public GameObject vipBadgeWithDuration;

    public GameObject tutorialPrompt;

    public Sprite vipGuitarImage;

    public Sprite normGuitarImage;

    public Image guitarImage;

    public Text currentStreakText;

    public Text durationText;

    public Text currentLevelText;

    public CloseDialog whatsNewPopup;

    public PlayerLevelManager playerLevelManager;

    public NotificationPrompt notificationPrompt;

    public ExperienceBar experienceBar;

    private bool cancelPopups;

    /// <summary>
    /// Subscribing in Awake means premium changes reach SetPremium even before Start runs.
    /// </summary>
    private void Awake()
    {
        PlayerProfile.onPremiumStatusChanged += SetPremium;
    }

    private void Start()
    {
        SetupVIPUIElements();
    }

    public void TESTCODE_REMOVE_VIP()
    {
        Debug.Log("Removing VIP status");
        AccessManager.ClearPremium();
    }

    public void TESTCODE_MARK_AS_NEW_USER()
    {
        Debug.Log("Marking as new user");
        AccessManager.ClearTrial();
    }

    private void SetPremium(bool premium)
    {
        SetupVIPUIElements();
    }


    private void TestTooltips()
    {
    }

    /// <summary>
    /// Shown once: the "seen_skipped_prompt" flag is set as soon as the prompt appears, so later
    /// enables skip it.
    /// </summary>
    private void ShowTutorialPrompt()
    {
        if (Onboard.skippedTutorial && AccessManager.IsOnFreeTrial && PlayerPrefs.GetInt("seen_skipped_prompt", 0) == 0)
        {
            tutorialSkippedPrompt.SetActive(value: true);
            PlayerPrefs.SetInt("seen_skipped_prompt", 1);
        }
    }


    private void SetCurrentStreak(int streak)
    {
        currentStreakText.text = streak + string.Empty;
    }

    /// <summary>
    /// Premium players get one of three layouts: code trial hides the VIP button and shows
    /// remaining days, free trial shows both the button and the days, and otherwise only the plain
    /// badge is shown.
    /// </summary>
    private void SetupVIPUIElements()
    {
        if (PlayerProfile.isPremium)
        {
            vipBg.SetActive(value: true);
            normBg.SetActive(value: false);
            guitarImage.sprite = vipGuitarImage;
            if (AccessManager.IsOnGuitarCodeTrial)
            {
                Debug.Log("VIP: ON GUITAR CODE TRIAL");
                buttonVIP.SetActive(value: false);
                vipBadgeWithDuration.SetActive(value: true);
                var timeLeft = AccessManager.DaysToExpiration;
                // Rounds partial days up without rounding whole ones: 2.3 becomes 3.2999 and
                // floors to 3, while 2.0 becomes 2.9999 and floors to 2.
                var timeLeftRest = Mathf.FloorToInt ((timeLeft + 0.9999f));
                durationText.text = timeLeftRest + " DAYS LEFT";
            }
            else if (AccessManager.IsOnFreeTrial)
            {
                Debug.Log("VIP: ON NOHASSLE TRIAL");
                buttonVIP.SetActive(value: true);
                buttonVIP.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f);
                vipBadgeWithDuration.SetActive(value: true);

                var timeLeft = AccessManager.DaysToExpiration;
                var timeLeftRest = Mathf.FloorToInt ((timeLeft + 0.9999f));

                durationText.text = timeLeftRest + " DAYS LEFT";
            }
            else {
                Debug.Log("VIP: NO TRIAL");
                buttonVIP.SetActive(value: false);
                vipBadge.SetActive(true);
                vipBadgeWithDuration.SetActive(value: false);
            }
        }
        else
        {
            guitarImage.sprite = normGuitarImage;
            vipBadge.SetActive(value: false);
            vipBadgeWithDuration.SetActive(value: false);
            vipBg.SetActive(value: false);
            normBg.SetActive(value: true);
            Debug.Log("NO VIP");
            buttonVIP.SetActive(value: true);
            // The button is centred during a branded guitar-code period and offset to (-55, -14)
            // otherwise.
            buttonVIP.GetComponent<RectTransform>().anchoredPosition = BrandingManager.IsOnBrandedGuitarCodePeriod ? new Vector2(0f, 0f) : new Vector2(-55, -14);
            Debug.Log("VIP BUTTON SHOWED");
        }
    }

    private void SetupBackground()
    {
        // The BackgroundSwitcher is optional; without it this step does nothing.
        if (this.gameObject.GetComponent<BackgroundSwitcher>() != null)
        {
            this.gameObject.GetComponent<BackgroundSwitcher>().SetPremium(PlayerProfile.isPremium);
        }
    }

    /// <summary>
    /// Refreshes level, experience and premium visuals on every activation, hides the info window
    /// if it was left open, and clears the navigation stack.
    /// </summary>
    public void OnEnable()
    {
        cancelPopups = false;
        PlayerLevelManager.LevelAdvancement currentLevelAdvancement = playerLevelManager.GetCurrentLevelAdvancement();
        experienceBar.SetExperienceFill(currentLevelAdvancement.currentExp, currentLevelAdvancement.requiredToLevelExp);
        currentLevelText.text = currentLevelAdvancement.level.ToString();
        Debug.Log("Main menu OnEnable()");
        if (infoWindow.activeSelf)
        {
            infoWindow.SetActive(value: false);
        }
        SetupVIPUIElements();
        SetupBackground();
        // The premium status refresh is deferred by two seconds; the tutorial prompt appears after
        // a quarter second.
        Invoke("DelayedOnEnable", 2f);
        Invoke("ShowTutorialPrompt", 0.25f);
        AnimateScreenTransition.ResetNavigationStack();
    }

    public void DisableTutorialPrompt()
    {
        tutorialSkippedPrompt.SetActive(false);
    }

    /// <summary>
    /// Sets cancelPopups, hides both backgrounds and cancels the pending tutorial prompt.
    /// </summary>
    private void OnDisable()
    {
        cancelPopups = true;
        if (vipBg != null)
        {
            vipBg.SetActive(value: false);
        }
        if (normBg != null)
        {
            normBg.SetActive(value: false);
        }
        CancelInvoke("ShowTutorialPrompt");
    }


    private void DelayedOnEnable()
    {
        AccessManager.UpdatePremiumStatus();
    }
}
