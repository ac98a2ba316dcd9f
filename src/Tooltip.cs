using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

// Tooltip object,  to be placed inside a canvas as a child of the tooltip viewer
public class Tooltip : MonoBehaviour {
	
	public TooltipViewer tooltipViewer; // Reference to dismiss tooltip
	public Text tooltipText; //UI text object to store text of tooltip
	public CanvasGroup cGroup; //Store ref to dismiss popup
	public RectTransform thisRect; //store ref tp see where we should be
	public GameObject highlightRect;
	public Button highlightButton;
	public Image background; //Store ref to pivot around this boundary

	public bool isOn; //toggle for tooltip pivot
	private GameObject duplicateObj; //duplicated object, for visualizing what partion is highlighted, a deprecated feature
	private GameObject targetObject; //Store prefab of targeted object
	private Vector2 screenSize;
	private Button targetButton; //button that received the dismiss listener
	private UnityAction targetDismissAction; //listener added to targetButton

	private TooltipViewer.OnTooltipDismiss dismissCallback;

    //show new tooltip with params on toPointObj
    public void ShowToolTip(GameObject toPointObj, string text, float fadeDuration, Vector2 screenSize, TooltipViewer.OnTooltipDismiss autoDismissCb = null, bool useDuplication = true){

        //set up variables for reference.
        this.targetObject = toPointObj;
        this.screenSize = screenSize;
        this.dismissCallback = autoDismissCb;

		isOn = true;

        //to be used later for calculations
        Vector3[] corners = new Vector3[4];
        
        //check for RectTransform attribute
        RectTransform targetRect = toPointObj.GetComponent<RectTransform>();
        if (targetRect != null){
            
            //no problem duplicating statically sized items
            //instead, for dynamic found buttons use a highlight rect
            RectTransform thisRectTarget = targetObject.GetComponent<RectTransform>();
            if (useDuplication) // DEPRECATED
            {
            }
            else
            {
                highlightRect.SetActive(true);

                RectTransform highlightRT = highlightRect.GetComponent<RectTransform>();
                highlightRT.pivot = thisRectTarget.pivot;
                highlightRT.anchorMax = thisRectTarget.anchorMax;
                highlightRT.anchorMin = thisRectTarget.anchorMin;
                highlightRT.sizeDelta = thisRectTarget.sizeDelta;

                highlightRect.transform.position = toPointObj.transform.position;

                highlightButton.onClick.RemoveAllListeners();
                if (targetButton != null) targetButton.onClick.RemoveListener(targetDismissAction);
                targetButton = null;
                Button buttonComp = toPointObj.GetComponent<Button>();
                if (buttonComp != null)
                {
                    targetButton = buttonComp;
                    targetDismissAction = () =>
                    {
                        tooltipViewer.DismissToolTip();
                    };
                    buttonComp.onClick.AddListener(targetDismissAction);

                    highlightButton.onClick.AddListener(() =>
                    {
                        buttonComp.onClick.Invoke();
                    });
                }
                else
                {
                    highlightButton.onClick.RemoveAllListeners();
                    highlightButton.onClick.AddListener(() =>
                    {
                        tooltipViewer.DismissToolTip();
                    });
                }
            }

            //retrieve corner coords of targeted object
            targetRect.GetWorldCorners(corners);
            
            //Locate where to place tooltip, based on tooltip viewer's dimensions(ScreenSize)
            Vector2 pivot = new Vector2();
            Vector3 scale = new Vector3();

            //x placement
            if(corners[1].x < screenSize.x / 2){
                //object is on left of Tooltip
                pivot.x = 0;
                scale.x = -1f;
            }
            else{
                pivot.x = 1;
                scale.x = 1;
            }

            //y placement
            if(corners[1].y < screenSize.y / 2){
                //object is on bottom
                pivot.y = 0;
                scale.y = 1;
                thisRect.pivot = pivot;
                thisRect.position = (corners[1] + corners[2])/2;//hard set in middle
                background.rectTransform.localScale = scale;
            }
            else{
                //object is on top
                pivot.y = 1;
                scale.y = -1;
                thisRect.pivot = pivot;
                thisRect.position = (corners[0] + corners[3])/2;
                background.rectTransform.localScale = scale;
            }

            tooltipText.text = text;

            StartCoroutine(FadeInOrOut(true, fadeDuration));
        }
    }

	public void DismissTooltip(float fadeDuration, bool callDismissCb){
		isOn = false;
		if (targetButton != null) targetButton.onClick.RemoveListener(targetDismissAction);
		targetButton = null;
		StartCoroutine(FadeInOrOut(false, fadeDuration, callDismissCb));
	}

	IEnumerator FadeInOrOut(bool fadeIn, float duration, bool callDismissCb = false){
		//is case of fade in, reset color of popup
		if(fadeIn){
			cGroup.alpha = 0f;
		}
		float elapsed = 0f;
		while (elapsed < duration){
			elapsed += Time.deltaTime;
			if(fadeIn){
				cGroup.alpha = (elapsed / duration);
			}
			else{
				cGroup.alpha = 1f - (elapsed / duration);
			}
			yield return null;
		}
		if(fadeIn){
			cGroup.alpha = 1f;
		}
		else{
			cGroup.alpha = 0f;
            Destroy(duplicateObj);
            gameObject.SetActive(false);
            if (dismissCallback != null)
            {
                dismissCallback();
            }
		}
	}

    //placement locking
    void Update ()
    {
        if (isOn)
        {
            if (targetObject != null)
            {
                if (duplicateObj != null)
                    duplicateObj.transform.position = targetObject.transform.position;

                if (highlightRect != null)
                {
                    highlightRect.transform.position = targetObject.transform.position;
                }

                Vector3[] corners = new Vector3[4];

                //check for RectTransform attribute
                RectTransform targetRect = targetObject.GetComponent<RectTransform>();
                if (targetRect != null)
                {

                    //retrieve corner coords of targeted object
                    targetRect.GetWorldCorners(corners);

                    //Locate where to place tooltip, based on tooltip viewer's dimensions(ScreenSize)
                    Vector2 pivot = new Vector2();
                    Vector3 scale = new Vector3();

                    //x placement
                    if (corners[1].x < screenSize.x / 2)
                    {
                        //object is on left of Tooltip
                        pivot.x = 0;
                        scale.x = -1f;
                    }
                    else
                    {
                        pivot.x = 1;
                        scale.x = 1;
                    }

                    //y placement
                    if (corners[1].y < screenSize.y / 2)
                    {
                        //object is on bottom
                        pivot.y = 0;
                        scale.y = 1;
                        thisRect.pivot = pivot;
                        thisRect.position = (corners[1] + corners[2]) / 2;//hard set in middle
                        background.rectTransform.localScale = scale;
                    }
                    else
                    {
                        //object is on top
                        pivot.y = 1;
                        scale.y = -1;
                        thisRect.pivot = pivot;
                        thisRect.position = (corners[0] + corners[3]) / 2;
                        background.rectTransform.localScale = scale;
                    }
                }
            }
        }
    }
}
