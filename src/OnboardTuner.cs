/*
 * Runs a guided tuning walkthrough that moves through the strings one at a time. Entering
 * onboarding swaps which scene objects are active, puts the tuner logic into manual string
 * selection, subscribes to its tuning-state event and starts a timed introduction. Each in-tune
 * report for the current target starts a coroutine that shows a message, waits, and then advances
 * the target through SetTargetString, which passes the index to the event, the logic, the
 * controller and the message position. After the last string, a congratulation sequence shows a
 * popup and plays the ending clip. Disabling the component undoes this setup and restores the
 * defaults.
 */
using System.Collections; 
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

public class OnboardTuner : MonoBehaviour
{
    /// <summary>
    /// String indices run from 0 to 5, and only index 5 finishes the walkthrough instead of
    /// advancing.
    /// </summary>
    const int StringCount = 6;

    /// <summary>
    /// The serializable UnityEvent subclass lets listeners be wired in the inspector, and it
    /// carries the new target string index.
    /// </summary>
    [Serializable]
    public class OnTargetStringChanged : UnityEvent<int> { }

    public TunerController controller;
    public TunerLogic logic;

    public Text messageText;
    public RectTransform messageBox;
    public TunerString firstString;
    public Toggle firstPeg;
    public GameObject inTunePopup;
    public AudioClip endingClip;

    [Header("Onboarding Setup")]
    public GameObject[] enabledWhileOnboarding;
    public GameObject[] disabledWhileOnboarding;
    public OnTargetStringChanged onTargetStringChanged;

    private TutorialVoiceOver voiceOver;
    /// <summary>
    /// The audio source is created when onboarding is entered and destroyed when it exits, so it
    /// exists only during onboarding.
    /// </summary>
    private AudioSource audioSource;

    private int targetString = 0;
    private bool isOnboarding = false;
    /// <summary>
    /// On the first activation OnEnable runs before Start, so this flag makes that call do nothing
    /// and leaves the first entry to Start.
    /// </summary>
    private bool isStarted = false;
    /// <summary>
    /// This flag is true while a story coroutine is waiting, so repeated in-tune reports during
    /// that wait do not start a second one.
    /// </summary>
    private bool isStringInTune = false;
    private const float MessageDisplayTime = 3.0f;

    void Start()
    {
        isStarted = true;
        voiceOver = GetComponent<TutorialVoiceOver>();
        EnterOnboarding();
        
    }

    void OnEnable()
    {
        if (isStarted && !isOnboarding)
        {
            EnterOnboarding();
        }
    }

    void OnDisable()
    {
        if (isOnboarding)
        {
            ExitOnboarding();
        }
    }

    /// <summary>
    /// Out-of-tune reports are ignored. For example, target 2 is below 5, so it plays the story and
    /// advances, while target 5 finishes the guitar.
    /// </summary>
    public void OnStringInTuneChanged(bool inTune)
    {
        if (inTune && !isStringInTune)
        {
            Debug.Log("Onboarding: String " + targetString + " is in tune.\n");
            if (targetString < StringCount - 1)
            {
                StartCoroutine(PlayStringInTuneStory());
            }
            else
            {
                OnGuitarInTune();
            }
        }
    }

    /// <summary>
    /// The order is the listeners first, then the logic, then the controller, and the message box
    /// is moved last.
    /// </summary>
    private void SetTargetString(int stringIndex)
    {
        Debug.Log("Onboarding: Set target string to " + stringIndex + "\n");
        targetString = stringIndex;
        onTargetStringChanged.Invoke(targetString);
        Debug.Log("Onboarding: Set logic target string to " + stringIndex + "\n");
        logic.TargetString = targetString;
        Debug.Log("Onboarding: Set controller target string to " + stringIndex + "\n");
        controller.OnTargetStringChanged(targetString);
        PositionMessageByString(targetString);
    }

    /// <summary>
    /// Cases 0 to 4 each wait MessageDisplayTime and then advance the target by one. Target 5 never
    /// reaches here because OnStringInTuneChanged sends it to OnGuitarInTune.
    /// </summary>
    private IEnumerator PlayStringInTuneStory()
    {
        isStringInTune = true;
        switch (targetString)
        {
            case 0:
                // The analytics event is sent only while the saved onboarded flag is not 1.
                if (PlayerPrefs.GetInt("HasAlreadyBeenOnBoarded", 0) != 1)
                {
                    MellevelAnalytics.Instance().MixpanelLogEvent("Onboard - TunedFirstString", null);
                    MellevelAnalytics.Instance ().FlurryLogEvent("Onboard - TunedFirstString", (string[])null);
                }

                DisplayMessage("Great! The first string is in tune");
                yield return new WaitForSeconds(MessageDisplayTime);
                DisplayMessage("Now tune the A string");
                SetTargetString(targetString + 1);
                break;
            case 1:
                DisplayMessage("The A string is in tune");
                yield return new WaitForSeconds(MessageDisplayTime);
                DisplayMessage("Now do the same with the D string");
                SetTargetString(targetString + 1);
                break;
            case 2:
                DisplayMessage("The D string is in tune");
                yield return new WaitForSeconds(MessageDisplayTime);
                DisplayMessage("Now do the same with the G string");
                SetTargetString(targetString + 1);
                break;
            case 3:
                DisplayMessage("The G string is in tune");
                yield return new WaitForSeconds(MessageDisplayTime);
                DisplayMessage("Now do the same with the B string");
                SetTargetString(targetString + 1);
                break;
            case 4:
                DisplayMessage("The B string is in tune");
                yield return new WaitForSeconds(MessageDisplayTime);
                DisplayMessage("Finally tune the\nthin E string");
                SetTargetString(targetString + 1);
                break;
        }
        // The flag is cleared only after the wait and the advance, so the next string's in-tune
        // report is accepted.
        isStringInTune = false;
    }

    private void Reset()
    {
        SetTargetString(0);
    }

    private void EnterOnboarding()
    {
        Debug.Log("Start onboarding tuner\n");
        isOnboarding = true;
        isStringInTune = false;
        foreach (GameObject obj in enabledWhileOnboarding)
        {
            if (obj != null)
            {
                obj.SetActive(true);
            }
        }
        foreach (GameObject obj in disabledWhileOnboarding)
        {
            if (obj != null)
            {
                obj.SetActive(false);
            }
        }
        // The source is created only when it is null, because ExitOnboarding destroys it and
        // clears the reference, and the clip is assigned once here.
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.loop = false;
            audioSource.clip = endingClip;
        }
        inTunePopup.SetActive(false);
        // The target is reset to 0 before the logic is reconfigured, so the walkthrough always
        // starts from the first string.
        Reset();
        logic.StringSelectionMode = TunerLogic.StringSelection.Manual;
        // The listener is added on each entry and removed in ExitOnboarding, so each session has
        // exactly one subscription.
        logic.onTuningStateChanged.AddListener(OnStringInTuneChanged);
        // This value is 3 during onboarding, and ExitOnboarding sets it back to 1.
        logic.inTuneFreezeDuration = 3.0f;
        controller.SetStringButtonsInteractable(false);
        StartCoroutine(IntroductionSequence());
    }

    private void ExitOnboarding()
    {
        Debug.Log("Finish onboarding tuner\n");
        isOnboarding = false;
        controller.SetStringButtonsInteractable(true);
        logic.onTuningStateChanged.RemoveListener(OnStringInTuneChanged);
        logic.inTuneFreezeDuration = 1.0f;
        // Both the logic and the controller go back to string 0, and the logic is re-enabled
        // because the introduction or the congratulation may have disabled it.
        logic.TargetString = 0;
        logic.enabled = true;
        controller.OnTargetStringChanged(0);
        foreach (GameObject obj in enabledWhileOnboarding)
        {
            if (obj != null)
            {
                obj.SetActive(false);
            }
        }
        foreach (GameObject obj in disabledWhileOnboarding)
        {
            if (obj != null)
            {
                obj.SetActive(true);
            }
        }
        inTunePopup.SetActive(false);
        messageBox.gameObject.SetActive(false);

        if (audioSource != null)
        {
            audioSource.Stop();
            Destroy(audioSource);
            audioSource = null;
        }
    }

    /// <summary>
    /// The group allows switch-off just long enough to turn the peg off. After 17 seconds the first
    /// string is highlighted, the peg is turned on, the group is locked and the logic runs again.
    /// The first message appears 4 seconds later, 21 seconds after entry.
    /// </summary>
    private IEnumerator IntroductionSequence()
    {
        firstPeg.group.allowSwitchOff = true;
        firstPeg.isOn = false;
        messageBox.gameObject.SetActive(false);
        logic.enabled = false;
        yield return new WaitForSeconds(17.0f);
        firstString.SetHighlight(true);
        firstPeg.isOn = true;
        firstPeg.group.allowSwitchOff = false;
        logic.enabled = true;
        yield return new WaitForSeconds(4.0f);
        DisplayMessage("Tune the fat\nE string first");
        messageBox.gameObject.SetActive(true);
    }

    private void OnGuitarInTune()
    {
        DisplayMessage("The thin E string is in tune!");
        // The popup appears 2 seconds after this message and the clip plays 0.75 seconds later,
        // 2.75 seconds in total.
        StartCoroutine(CongratulationSequence());

        if (PlayerPrefs.GetInt("HasAlreadyBeenOnBoarded", 0) != 1)
        {
            MellevelAnalytics.Instance().MixpanelLogEvent("Onboard - TunedAllStrings", null);
            MellevelAnalytics.Instance ().FlurryLogEvent("Onboard - TunedAllStrings", (string[])null);
        }
    }

    private IEnumerator CongratulationSequence()
    {
        yield return new WaitForSeconds(2.0f);
        messageBox.gameObject.SetActive(false);
        logic.enabled = false;
        inTunePopup.SetActive(true);
        yield return new WaitForSeconds(0.75f);
        audioSource.Play();
    }

    private void DisplayMessage(string message)
    {
        messageText.text = message;
        Debug.Log("Onboarding message: " + message + "\n");
    }

    private void PositionMessageByString(int stringIndex)
    {
        // The box is placed at the handle of the current target, so the controller must have a
        // handle at every index from 0 to 5.
        messageBox.transform.localPosition = controller.handles[targetString].GetComponent<RectTransform>().localPosition;
        // Targets 0 to 2 keep an x scale of 1, and targets 3 to 5 are mirrored. For example,
        // target 4 gives -1, and the text receives the same x scale.
        messageBox.transform.localScale = new Vector3(targetString < 3 ? 1 : -1, 1.0f, 1.0f);
        messageText.transform.localScale = new Vector3(targetString < 3 ? 1 : -1, 1.0f, 1.0f);
    }
}
