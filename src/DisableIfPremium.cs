/*
 * Hides its object while the player is premium and shows it otherwise, rechecking on each premium
 * status change.
 */
using UnityEngine;

public class DisableIfPremium : MonoBehaviour {

    private void UpdateObject(bool isPremium) {
        gameObject.SetActive(!PlayerProfile.isPremium);
    }

    private void Awake() {
        PlayerProfile.onPremiumStatusChanged += UpdateObject;
        UpdateObject(PlayerProfile.isPremium);
    }
}
