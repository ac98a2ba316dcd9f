/*
 * Labels the player's access: Start subscribes to premium-status changes and runs once with the
 * current status, then the text shows days left for a branded trial that isn't a subscription, or
 * full access for other premium states.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;

public class VipTimeIndicator : MonoBehaviour {
    
    public Text vipTimeText;

    public void Start() {
        PlayerProfile.onPremiumStatusChanged += PremiumStatusChanged;
        PremiumStatusChanged(PlayerProfile.isPremium);
    }

    public void PremiumStatusChanged(bool isPremium) {
        // When isPremium is false, neither branch runs and the text keeps its last value.
        if (isPremium && !AccessManager.IsSubscription
                        && AccessManager.IsOnGuitarCodeTrial
                        && BrandingManager.IsOnBrandedGuitarCodePeriod)
        {
            int rounded = Mathf.RoundToInt(AccessManager.DaysToExpiration);
            // Whole days show when rounding gives at least 1; below that one decimal is shown,
            // e.g. 0.45 days rounds to 0 here and so displays 0.5, rounding away from zero.
            if (rounded > 0) {
                vipTimeText.text = "<size=24>TRIAL\n" +
                                    Mathf.RoundToInt(AccessManager.DaysToExpiration) + " DAYS</size>";
            } else {
                vipTimeText.text = "<size=24>TRIAL\n" +
                                  Math.Round((decimal)AccessManager.DaysToExpiration, 1, MidpointRounding.AwayFromZero) + " DAYS</size>";
            }
        } else if (isPremium) {    
            vipTimeText.text = "FULL\nACCESS";
        }        
    }
}
