/*
 * Keeps references to background, guitar, glow, VIP button and branding objects. SetPremium does
 * not read its flag and only calls UpdateBrandingGraphics, which, like Awake and OnEnable, has an
 * empty body.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackgroundSwitcher : MonoBehaviour
{
	public Texture premiumBackground;
	public GameObject basicGuitar;
	public GameObject basicGlow1;
	public GameObject vipGuitar;
	public GameObject vipGlow1;
	public GameObject buttonVIP;

	private Texture normalBackground;

	public GuitarCodeBranding guitarCodeBranding;
	public GameObject brandingLayer;
	public Image brandingGraphics;

	void Awake()
	{

	}

	void OnEnable()
	{
	}

	public void UpdateBrandingGraphics()
	{
	}



	public void SetPremium(bool premium)
	{
		UpdateBrandingGraphics();
	}
}
