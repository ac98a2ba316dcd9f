#define ENABLE_MIXPANEL
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TutorialManager : MonoBehaviour
{
#if ENABLE_MIXPANEL
    public TooltipViewer       m_viewer;
    public TutorialNotificationPrompt m_tutorialPrompt;
    public CloseDialog m_initialOnBoardPrompt;
    public SwipeInstructor swipeInstructor;
    public bool m_resetTutorials;

    public List<TutorialPoint> m_tutorialPoints;
    private const string TUTORIALS_ENABLED = "tutorials_enabled";
    private const string SELECTED_TUTORIAL_LEVEL = "selected_tutorial_level";
    private int _selectedTutorialLevel;
    private int _currentSequence = 0;
    public const string ALLOWED_TO_RUN = "_allowed_to_run";

    private bool _enabled;

    public static TutorialManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<TutorialManager>();
            return _instance;
        }
    }

    private static TutorialManager _instance;
    [System.Serializable]
    public enum StepType
    {
        Tooltip,
        Hidden,
        Notification
    }

    [System.Serializable]
    public class TutorialPoint
    {
        public int TutorialLevel;
        public string TutorialID = System.Guid.NewGuid().ToString();
        [Tooltip("Set to 0 for default delay")]
        [Range(0, 120)]
        public float ActivationDelay = 0;
        [Tooltip("Make sure you have right non-conflicting steps if using this.")]
        public bool RunWhenInactive = false;
        public bool NeedPrecondition;

        private bool _allowedToRun = false;
        public StepType stepType;
        public int timeToShow;
        public string tutorialText;
        public GameObject targetGameObject;
        public int sequenceNumber;
        public int postStepSequenceNumber;
        public UnityEvent preStepAction;
        public UnityEvent postStepAction;

        public int TimesShown { get; set; }

        public bool WasHidden { get; set; }

        public bool HasBeenShown { get; set; }

        public bool CancelRoutine { get; set; }

        public bool AllowedToRun
        {
            get
            {
                return _allowedToRun;
            }
            set
            {
                _allowedToRun = value;
                PlayerPrefs.SetInt(TutorialID + ALLOWED_TO_RUN, value ? 1 : 0);
            }
        }

        public void Init()
        {
            TimesShown = 0;
            if (PlayerPrefs.HasKey(TutorialID))
            {
                TimesShown = PlayerPrefs.GetInt(TutorialID, 0);
            }

            WasHidden = true;
            HasBeenShown = TimesShown > timeToShow ? true : false;
            CancelRoutine = false;
            AllowedToRun = PlayerPrefs.GetInt(TutorialID + ALLOWED_TO_RUN, 0) == 1;
        }

        public void MarkAsDone()
        {
            TimesShown = timeToShow + 1;
            PlayerPrefs.SetInt(TutorialID, TimesShown);
            HasBeenShown = true;
        }
    }

    private void Start()
    {
        _selectedTutorialLevel = PlayerPrefs.GetInt(SELECTED_TUTORIAL_LEVEL, 0);
        if (m_resetTutorials)
        {
            _selectedTutorialLevel = 0;
            ResetTutorials();
        }

        for (int i = 0; i < m_tutorialPoints.Count; i++)
        {
            m_tutorialPoints[i].Init();
        }

        if (PlayerPrefs.HasKey(TUTORIALS_ENABLED))
        {
            EnableTutorials(PlayerPrefs.GetInt(TUTORIALS_ENABLED) == 1);
        }
        else
        {
            EnableTutorials(true);
        }

        _currentSequence = 0;

        if ((Onboard.HasAlreadyOnboarded || Onboard.IsOnboardingCompleted) && PlayerPrefs.GetInt("old_onboarding_user", 0) == 0)
        {
            m_initialOnBoardPrompt.PreventOpening();
            PlayerPrefs.SetInt(SELECTED_TUTORIAL_LEVEL, 0);
            PlayerPrefs.SetInt("old_onboarding_user", 1);
        }
        else
        {
            if (GuitarCodeManager.GuitarCodeIssuer != "WelraRel")
                m_initialOnBoardPrompt.ShowIfNotShown();
        }
        Onboard.MarkBoardingComplete();
    }

    public void EnableTutorials(bool enableTutorials)
    {
        _enabled = enableTutorials;
        PlayerPrefs.SetInt(TUTORIALS_ENABLED, enableTutorials ? 1 : 0);
    }

    public void DisableTutorials(bool disableTutorials)
    {
        _enabled = !disableTutorials;
        PlayerPrefs.SetInt(TUTORIALS_ENABLED, disableTutorials ? 0 : 1);
    }

    public void ResetTutorials()
    {
        SetSequence(0);
        SetTutorialLevel(0);
        if(swipeInstructor != null)
        {
            swipeInstructor.ResetSeen();
        }
        for (int i = 0; i < m_tutorialPoints.Count; i++)
        {
            m_tutorialPoints[i].TimesShown = 0;
            m_tutorialPoints[i].WasHidden = true;
            m_tutorialPoints[i].HasBeenShown = false;
            m_tutorialPoints[i].CancelRoutine = false;
            m_tutorialPoints[i].AllowedToRun = false;

            PlayerPrefs.SetInt(m_tutorialPoints[i].TutorialID, 0);
            PlayerPrefs.DeleteKey(m_tutorialPoints[i].TutorialID);
        }

        PlayerPrefs.Save();
        EnableTutorials(true);

        MellevelAnalytics.Instance().MixpanelLogEvent("NO_tutorialReset", new Dictionary<string, object>
            {
                { "time from start", Time.realtimeSinceStartup}
            });
    }

    public void SetTutorialLevel(int tutorialLevel)
    {
        _selectedTutorialLevel = tutorialLevel;
        PlayerPrefs.SetInt(SELECTED_TUTORIAL_LEVEL, tutorialLevel);
        if (tutorialLevel > 0)
        {
            string skillLevel;
            switch (tutorialLevel)
            {
                case 1:
                    skillLevel = "beginner";
                    break;
                case 2:
                    skillLevel = "intermediate";
                    break;
                case 3:
                    skillLevel = "advanced_new";
                    break;
                default:
                    skillLevel = "undefined";
                    break;
            }

            MellevelAnalytics.Instance().MixpanelLogEvent("NO_skillLevelSelected", new Dictionary<string, object>
            {
                { "skill level", skillLevel },
                { "time from start", Time.realtimeSinceStartup}
            });
        }
        else
        {
            MellevelAnalytics.Instance().MixpanelLogEvent("NO_skillSelectionSkipped", new Dictionary<string, object>
            {
                { "time from start", Time.realtimeSinceStartup}
            });
        }
    }

    public void HasGuitar(bool reportHasGuitar)
    {
        string guitarStatus = reportHasGuitar ? "true" : "false";

        MellevelAnalytics.Instance().MixpanelLogEvent("NO_hadGuitarOnStartQuestion", new Dictionary<string, object>
        {
            { "had guitar", guitarStatus },
            { "time from start", Time.realtimeSinceStartup}
        });

    }

    public IEnumerator ActivatePoint(TutorialPoint point)
    {
        point.HasBeenShown = true;
        if (point.ActivationDelay == 0)
        {
            yield return new WaitForEndOfFrame();
        }
        else
        {
            yield return new WaitForSeconds(point.ActivationDelay);
        }

        point.preStepAction.Invoke();
        if (!point.CancelRoutine)
        {
            switch (point.stepType)
            {
                case StepType.Hidden:
                    StartCoroutine(InvokeTutorialAction(point.TutorialID));
                    break;
                case StepType.Notification:
                    m_tutorialPrompt.SetBody(point.tutorialText);
                    m_tutorialPrompt.SetTutorialID(point.TutorialID);
                    m_tutorialPrompt.SetVisible(true);
                    break;
                case StepType.Tooltip:
                    m_viewer.SetTutorialID(point.TutorialID);
                    m_viewer.ShowTooltipFor(point.targetGameObject, point.tutorialText, -1);
                    break;
            }

            if(point.stepType != StepType.Hidden)
            {
                MellevelAnalytics.Instance().MixpanelLogEvent("NO_dialog_shown", new Dictionary<string, object>
                {
                    { "dialog name", point.TutorialID }
                });
            }
        }
    }

    public void AdvanceSequence()
    {
        _currentSequence++;
    }

    public void SetSequence(int sequence)
    {
        _currentSequence = sequence;
    }

    public IEnumerator InvokeTutorialAction(string tutorialID)
    {
        yield return new WaitForSeconds(.5f);
        TutorialPoint point = m_tutorialPoints.Find(p => p.TutorialID == tutorialID);

        if (point != null)
        {
            if (point.TutorialLevel < 5)
            {
                SetSequence(point.postStepSequenceNumber);
            }
            point.postStepAction.Invoke();
        }
    }

    void Update()
    {
        if(!_enabled)
        {
            return;
        }

        for (int i = 0; i < m_tutorialPoints.Count; i++)
        {
            TutorialPoint point = m_tutorialPoints[i];
            if (point.TutorialLevel > 5 && point.targetGameObject != null && point.TimesShown < point.timeToShow && point.NeedPrecondition == point.AllowedToRun)
            {
                if (ShouldRun(point) && point.WasHidden)
                {
                    point.WasHidden = false;
                    StartCoroutine(ActivatePoint(point));
                    point.MarkAsDone();
                }
                else if (!ShouldRun(point))
                {
                    point.WasHidden = true;
                }
            }

            if (point.TutorialLevel != _selectedTutorialLevel || point.targetGameObject == null)
            {
                continue;
            }

            bool shouldRun = ShouldRun(point);

            if (!point.HasBeenShown && shouldRun && point.TimesShown == point.timeToShow && _currentSequence == point.sequenceNumber)
            {
                StartCoroutine(ActivatePoint(point));
                PlayerPrefs.SetInt(point.TutorialID, point.TimesShown + 1); // mark as shown
            }

            if (point.WasHidden && shouldRun && _currentSequence == point.sequenceNumber)
            {
                point.TimesShown++;
                point.WasHidden = false;
                PlayerPrefs.SetInt(point.TutorialID, point.TimesShown);
            }
            else if (!point.WasHidden && !shouldRun)
            {
                point.WasHidden = true;
            }
        }
    }

    private bool ShouldRun(TutorialPoint point)
    {
        return point.RunWhenInactive ? !point.targetGameObject.activeInHierarchy : point.targetGameObject.activeInHierarchy;
    }
#endif
}
