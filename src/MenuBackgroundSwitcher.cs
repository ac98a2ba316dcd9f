/*
 * Each time the object is enabled, sets its Image to the VIP or normal background according to
 * PlayerProfile.isPremium, so a status change shows on the next enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuBackgroundSwitcher : MonoBehaviour {

    public Sprite normBackgroundSprite;
    public Sprite vipBackgroundSprite;

    private Image image;

    void OnEnable () {
        // handle if fired before Awake
        if (image == null) {
            image = gameObject.GetComponent<Image>();
        }

        if (image != null) {
            if (PlayerProfile.isPremium) {
                image.sprite = vipBackgroundSprite;

            } else {
                image.sprite = normBackgroundSprite;
            }
        }
    }
}
