/*
 * Tracks whether a trial purchase screen may be offered: a menu must grant permission first, and
 * each trigger uses that permission up and consults a request counter.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using DG.Tweening;

public class ReEngagementHandler : MonoBehaviour
{
    private static ReEngagementHandler _instance;

    private bool _trialPurchaseScreenAllowed;

    private int _shownTimes;

    private int _requestCounter;

    [SerializeField]
    private PurchaseWindowContext purchaseWindowContext;
    
    // Use this for initialization
    void Start()
    {
        _instance = this;
    }

    public static void TriggerTrialOfferScreen(float trialDays = 0, string title = "default", string description = "default", string url = "default")
    {
        
    }

    //Only to be triggered from main-menu or tutorial menu
    public void EnableReengagementPurchaseScreen()
    {
        _trialPurchaseScreenAllowed = true;
    }

    /// <summary>
    /// Returns true while _shownTimes is zero, and otherwise only on the third and seventh
    /// requests, because the counter is checked before the increment that happens on every call.
    /// </summary>
    private bool ShouldShowPurchaseScreen()
    {
        if (_shownTimes == 0 || _requestCounter == 2 || _requestCounter == 6)
        {
            //will return true
            _requestCounter++;
            return true;
        }
        _requestCounter++;
        return false;
    }

    //Only to be triggered from main-menu or tutorial menu
    public void TriggerTrialPurchaseScreen()
    {

        // The && short-circuits, so the counter only advances while permission is granted;
        // permission is cleared whatever the outcome.
        if (_trialPurchaseScreenAllowed && ShouldShowPurchaseScreen())
        {
            
        }
        _trialPurchaseScreenAllowed = false;
    }

}
