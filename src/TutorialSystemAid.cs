using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using System;
using UnityEngine.UI;


public class TutorialSystemAid : MonoBehaviour
{
    #region VARIABLES
    [Tooltip("Parent in tree from where to look for the child")]
    public GameObject ListElementParent;
    public GameObject m_FreeTrialScreen;
    public InputField m_inputField;
    private string _stepTargetTutorial;
    #endregion
    #region METHODS
    private TutorialManager.TutorialPoint GetTutorialById(string tutorialID)
    {
        return TutorialManager.Instance.m_tutorialPoints.Find(delegate (TutorialManager.TutorialPoint p)
        {
            return p.TutorialID == tutorialID;
        });
    }

    public void ResetTutorials()
    {
        TutorialManager.Instance.ResetTutorials();

        //also remove output from custom tutorial
        PlayerPrefs.DeleteKey("tutorial_custom_showTrial_allowed_to_run");
    }

    public void FindListElementForTutorial(string tutorialID)
    {
        if (ListElementParent != null)
        {
            //find scripts that are children of the "ListElementParent"
            ListElement[] scrollScripts = ListElementParent.transform.GetComponentsInChildren<ListElement>();
            for (int i = 0; i < scrollScripts.Length; i++)
            {
                //find only active children of the parent go.
                if (scrollScripts[i].gameObject.activeInHierarchy)
                {

                    //select scrolling Game Object
                    GameObject scroll = scrollScripts[i].gameObject;
                    //inject in tutorial
                    TutorialManager.TutorialPoint tp = GetTutorialById(tutorialID);
                    if (tp != null)
                        tp.targetGameObject = scroll;
                }
            }
        }
    }

    /// <summary>
    /// A function that must be called in order for example to show a screen when we are ready with the onboarding process
    /// </summary>
    /// <param name="tutorialID"></param>
    public void AttemptCustomTutorialStep(string tutorialID)
    {
        TutorialManager.TutorialPoint tP = GetTutorialById(tutorialID);
        if (tP != null && tP.TutorialLevel > 5 && tP.AllowedToRun && !tP.HasBeenShown && tutorialID == "tutorial_custom_showTrial")
        {
            ShowTrialActivatedScreen();

            //IMPORTANT: in the end just mark the step as done to not repeat the same moment again.
            tP.MarkAsDone();
        }
    }

    /// <summary>
    /// If the user jumps in other screens when he needs to be into a screen the tutorial won't follow (this should never happen cause is and exception, but let's prevent this)
    /// </summary>
    /// <param name="tutorialID"></param>
    public void CancelTutorialStep(string tutorialID)
    {
        TutorialManager.TutorialPoint tP = GetTutorialById(tutorialID);
        if (tP != null)
        {
            //cancel the routine if for example the user has to escape the screen
            tP.CancelRoutine = true;
            //and mark it as finished
            tP.MarkAsDone();
        }
    }

    /// <summary>
    /// Must be called for example when you want to start/show a tutorial step
    /// </summary>
    /// <param name="tutorialID"></param>
    public void AllowRunningStep(string tutorialID)
    {
        TutorialManager.TutorialPoint tP = GetTutorialById(tutorialID);
        if (tP != null)
        {
            //allow an action to run in the tutorial
            tP.AllowedToRun = true;
        }
    }

    public void ShowTrialActivatedScreen()
    {
        if (AccessManager.IsOnFreeTrial) {
            CloseDialog dialog = m_FreeTrialScreen.GetComponent<CloseDialog>();
            dialog.ShowIfNotShown();
        }

        MellevelAnalytics.Instance().MixpanelLogEvent("NO_newOnboardingTunnelFinished",
                new Dictionary<string, object>() { 
                    { "time from start", Time.realtimeSinceStartup }
                });
    } 
        

    IEnumerator InsertText(string inputText, InputField inputfield)
    {
        inputfield.text = string.Empty;
        for (int i = 0; i < inputText.Length; i++) {
            yield return new WaitForSeconds(0.2f);
            inputfield.text += inputText[i];
        }

        FindListElementForTutorial(_stepTargetTutorial);
    }

    public void TypeWriteText(string text)
    {
        StartCoroutine(InsertText(text, m_inputField));
    }

    public void PrimeTypeWriterForTutorial(string tutorialID)
    {
        _stepTargetTutorial = tutorialID;
    }
    #endregion

}
