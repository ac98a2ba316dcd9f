/*
 * Opens and closes an info popup by calling Show or Hide on each listed object that has an
 * animated UI component, and by turning raycast blocking on two overlay images on or off. Opening
 * moves focus to one selectable and closing moves it to another; hidden records which call came
 * last.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using DG.Tweening;

public class InfoPopup : MonoBehaviour
{
    public GameObject[] animateWhenOpened;
    public Selectable defaultSelectableOpen;
    public Selectable defaultSelectableClosed;
    public Image infoOverlayFadeImage;
    public Image popupOverlayBgImage;

    public bool hidden = true;

    public void ShowInfoPopup()
    {
        foreach (GameObject go in animateWhenOpened)
        {
            // Objects without an IAnimatedUIComponent are skipped without error.
            IAnimatedUIComponent animate = go.GetComponent<IAnimatedUIComponent>();

            if (animate != null)
            {
                animate.Show();
            }
        }

        defaultSelectableOpen.Select();
        infoOverlayFadeImage.raycastTarget = true;
        popupOverlayBgImage.raycastTarget = true;

        hidden = false;
    }

    public void HideInfoPopup()
    {
        foreach (GameObject go in animateWhenOpened)
        {
            IAnimatedUIComponent animate = go.GetComponent<IAnimatedUIComponent>();

            if (animate != null)
            {
                animate.Hide();
            }
        }

        infoOverlayFadeImage.raycastTarget = false;
        popupOverlayBgImage.raycastTarget = false;
        defaultSelectableClosed.Select();

        hidden = true;

    }
}
