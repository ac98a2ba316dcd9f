using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TooltipViewer : MonoBehaviour {
    public static TooltipViewer Instance;

    public Tooltip tooltip;
    public Image fadeBg;
    private Vector2 screenSize;

    private string tutorialID;

    private const bool shouldUseDuplication = false;

    public float initFadeInDuration = 0.5f;
    public float tooltipFadeInDuration = 0.5f;

    public delegate void OnTooltipDismiss();

    void Start(){
		tooltip.gameObject.SetActive(false);
		fadeBg.gameObject.SetActive(false);
		Vector3[] corners = new Vector3[4];
        gameObject.GetComponent<RectTransform>().GetWorldCorners (corners); //Grab dimmensions
		//to know where the extremes of the tooltip viewer are. Reason for this is that they may be different, in the case of upgrades page (Small window in a very big canvas)
		screenSize = new Vector2(corners[2].x, corners[2].y);
		if (Instance == null) Instance = this;

        tutorialID = string.Empty;
	}

    public static void DismissTooltips()
    {
        Instance.DismissToolTip(true);
    }

    public void SetTutorialID(string tutorialID)
    {
        this.tutorialID = tutorialID;
    }

    public void TestTooltip(){
		ShowTooltipFor(fadeBg.gameObject, "Testing a magnificent tooltip that explains everything.", 5);
	}

    public void ShowTooltipFor(GameObject toPointObj, string tooltipText, float dismissTimeInSeconds = 0, OnTooltipDismiss dismissCallback = null){

        tooltip.gameObject.SetActive(true);
        StartCoroutine(FadeInOrOut(true));
        tooltip.ShowToolTip(toPointObj, tooltipText, tooltipFadeInDuration, screenSize, dismissCallback, shouldUseDuplication);
        CancelInvoke("AutoDismiss");

        if (dismissTimeInSeconds > 0)
        {
            Invoke("AutoDismiss", dismissTimeInSeconds);
        }
    }

    void AutoDismiss()
    {
        if (tooltip.isOn)
        {
            DismissToolTip(true);
        }
    }

    public void DismissToolTip(bool invokeCallback = false){
        if (tooltip.isOn)
        {
            StartCoroutine(FadeInOrOut(false));
            tooltip.DismissTooltip(tooltipFadeInDuration, invokeCallback);
            
            if(tutorialID != string.Empty)
            {
                StartCoroutine(TutorialManager.Instance.InvokeTutorialAction(tutorialID));
            }
            tutorialID = string.Empty;
        }
	}


    //functions to fade the background in and out
    //logically performed because here the logic to grapple the button offers more options
	IEnumerator FadeInOrOut(bool fadeIn){
		Color c = fadeBg.color;
		if(fadeIn){
			fadeBg.gameObject.SetActive(true);
			c.a = 0f;
			fadeBg.color = c;
		}
		float elapsed = 0f;
		while (elapsed < initFadeInDuration){
			elapsed += Time.deltaTime; //elapsed user-time
            if (fadeIn)
            {
                c.a = 0.6f * (elapsed / initFadeInDuration);
            }
            else
            {
                c.a = 0.6f * (1 - (elapsed /initFadeInDuration));
            }
            fadeBg.color = c;
            yield return null;
		}
		//Make set sure firm fade in
		if(fadeIn){c.a = 0.6f;}
		else{c.a = 0f;}
		fadeBg.color = c;

		//if in fadeOut, turn off the fade BG
        if (!fadeIn)
        {
            fadeBg.gameObject.SetActive(false);
        }
	}
}
