/*
 * Gates a consent screen: every toggle in Required must be on before the continue button becomes
 * interactable, while the optional toggles never affect it. Each time the screen is enabled, all
 * toggles are cleared and the fadeable widgets are hidden. A valid click shows them, runs the
 * transition and moves the paginator to pageToPaginate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GDPRCompliance : MonoBehaviour
{
    [SerializeField]
    private List<Toggle> Required;

    [SerializeField]
    private List<Toggle> notRequired;

    [SerializeField]
    private AnimateScreenTransition transitionAnimator;

    [SerializeField]
    private Pagination paginator;

    [SerializeField]
    private int pageToPaginate;

    [SerializeField]
    private Button continueButton;

    [SerializeField]
    private List<GameObject> fadeableObjects;

    private bool GDPRComplianceIsGo = true;

    public void OnEnable()
    {
        for(int i = 0; i < Required.Count; i++)
        {
            Required[i].isOn = false;
        }

        for (int i = 0; i < notRequired.Count; i++)
        {
            notRequired[i].isOn = false;
        }

        for (int i = 0; i < fadeableObjects.Count; i++)
        {
            fadeableObjects[i].GetComponent<FadeableUIWidget>().Hide();
        }
    }


    // Update is called once per frame
    public void Update()
    {
        // Polling every frame keeps the button state in step with toggles changed by any means.
        CheckToggles();
    }

    public void OnClick()
    {
        // Rechecked on click rather than relying on the result from the last frame.
        CheckToggles();

        if (GDPRComplianceIsGo)
        {
            for (int i = 0; i < fadeableObjects.Count; i++)
            {
                fadeableObjects[i].GetComponent<FadeableUIWidget>().Show();
            }
            transitionAnimator.Transition();
            paginator.MoveToPage(pageToPaginate);
        }
    }

    
    public void CheckToggles()
    {
        GDPRComplianceIsGo = true;
        // An empty Required list leaves the flag true, so the button is enabled at once.
        for (int i = 0; i < Required.Count; i++)
        {
            if (!Required[i].isOn)
            {
                GDPRComplianceIsGo = false;
            }
        }
        continueButton.interactable = GDPRComplianceIsGo;
    }
}
