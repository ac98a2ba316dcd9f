/*
 * Shows or hides a set of promotional banners on start, whenever the app regains focus, and when
 * premium status changes. Banners appear only for non-premium or free-trial users outside the
 * control test group. Otherwise every banner that is active is turned off.
 */
using UnityEngine;
using Modules.Config;

public class DummyCtaController : MonoBehaviour
{
	[SerializeField]
    private GameObject[] dummyCtaBanners;

    private void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus)
            ToggleBanner();
    }

	private void Start()
	{
        PlayerProfile.onPremiumStatusChanged += (bool premium) => { ToggleBanner(); };
		ToggleBanner();
	}

	private void ToggleBanner()
	{
        if (PlayerProfile.isPremium == false || AccessManager.IsOnFreeTrial == true)
        {
			if (AppConfig.MonetizationOption.IntroScreenConfig.TestGroup != IntroModel.IntroScreenVariant.controlGroup)
			{
				foreach (GameObject banner in dummyCtaBanners)
				{
					banner.SetActive(true);
				}
				return;
			}
        }
        foreach (GameObject banner in dummyCtaBanners)
        {
            if (banner.activeSelf == true)
            {
                banner.SetActive(false);
            }
        }
	}
}
