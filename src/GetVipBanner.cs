/*
 * Drives a store banner from premium status and trial song plays, choosing its text and visibility
 * by the current test group. Awake subscribes to both static change events and applies the current
 * state at once. The delegates are static, so the handlers keep running while the banner is
 * inactive and may reactivate it. Each handled change invokes onScalingRequirementChanged, so the
 * song list container can query ShouldScaleSongListContainer again.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class GetVipBanner : SongListContainerScalerDelegate
{
	public Text textBar;

	public Text buttonText;

	public string stringNameForBannerText = "Vip Banner Text";

	[Multiline]
	public string baseStoreButtonString = "GET FULL\n<SIZE=32>ACCESS</SIZE>";

	[Multiline]
	public string alternativeStoreButtonString = "TRY FULL\n<SIZE=32>ACCESS</SIZE>";

	private void Awake()
	{
		PlayerProfile.onPremiumStatusChanged = (PlayerProfile.PremiumStatusUpdate)Delegate.Combine(PlayerProfile.onPremiumStatusChanged, new PlayerProfile.PremiumStatusUpdate(this.PremiumStatusChanged));
		AccessManager.onTrialSongPlaysUpdated = (Action<int>)Delegate.Combine(AccessManager.onTrialSongPlaysUpdated, new Action<int>(this.TrialSongPlayStatusChanged));
		this.PremiumStatusChanged(PlayerProfile.isPremium);
		this.TrialSongPlayStatusChanged(AccessManager.TrialSongPlays);
	}

	private void OnEnable()
	{
		TermData termData = LocalizationManager.GetTermData("Vip Prompt");
		if (termData != null && this.buttonText != null)
		{
			// The localized prompt replaces the default button string only when the term exists.
			this.baseStoreButtonString = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Vip Prompt", string.Empty);
			this.buttonText.text = this.baseStoreButtonString;
		}
		this.PremiumStatusChanged(PlayerProfile.isPremium);
	}

	public void PremiumStatusChanged(bool isPremium)
	{
		if (ABTestUtils.Instance.CurrentTestGroup == ABTestUtils.TestGroup.A)
		{
			if (isPremium && AccessManager.IsOnFreeTrial)
			{
				// Days are rounded, so 2.6 days shows as 3 followed by the localized Days Left
				// text.
				this.textBar.text = Mathf.RoundToInt(AccessManager.DaysToExpiration) + " " + LocalizationFromScriptUtil.TryGetLocalizationForTerm("Days Left", "Days Left");
				base.gameObject.SetActive(true);
			}
			else if (isPremium)
			{
				base.gameObject.SetActive(false);
			}
			else
			{
				this.textBar.text = AppStrings.StringForName(this.stringNameForBannerText);
				base.gameObject.SetActive(true);
			}
			this.onScalingRequirementChanged.Invoke();
		}
		else if (ABTestUtils.Instance.CurrentTestGroup == ABTestUtils.TestGroup.B)
		{
			// A premium user on free trial matches none of these branches, so the text and
			// visibility stay as they were.
			if (isPremium && !AccessManager.IsOnFreeTrial)
			{
				base.gameObject.SetActive(false);
			}
			else if (!isPremium && AccessManager.TrialSongPlays <= 0)
			{
				this.textBar.text = AppStrings.StringForName(this.stringNameForBannerText);
				base.gameObject.SetActive(true);
			}
			else if (!isPremium && AccessManager.TrialSongPlays > 0)
			{
				this.textBar.text = string.Concat(new object[]
				{
					AccessManager.TrialSongPlays,
					" ",
					LocalizationFromScriptUtil.TryGetLocalizationForTerm("Songs Left", "Songs Left")
				});
				base.gameObject.SetActive(true);
			}
			this.onScalingRequirementChanged.Invoke();
		}
	}

	public void TrialSongPlayStatusChanged(int songPlaysLeft)
	{
		// Only group B shows play counts, and other groups ignore this event.
		if (ABTestUtils.Instance.CurrentTestGroup == ABTestUtils.TestGroup.B)
		{
			if (PlayerProfile.isPremium && !AccessManager.IsOnFreeTrial)
			{
				base.gameObject.SetActive(false);
			}
			else if (songPlaysLeft > 0)
			{
				TermData termData = LocalizationManager.GetTermData("Songs Left");
				// Uses the count passed in and reads the translation from the first localization
				// source for the current language.
				this.textBar.text = string.Concat(new object[]
				{
					songPlaysLeft,
					" ",
					termData.GetTranslation(LocalizationManager.Sources[0].GetLanguageIndex(LocalizationManager.CurrentLanguage, true, true), eTransTag_Input.Any)
				});
				base.gameObject.SetActive(true);
			}
			else
			{
				this.textBar.text = AppStrings.StringForName(this.stringNameForBannerText);
				base.gameObject.SetActive(true);
			}
			this.onScalingRequirementChanged.Invoke();
		}
	}

	public override bool ShouldScaleSongListContainer(SongListContainerScaler scaler)
	{
		// The banner needs room only for non-premium users or for users on free trial.
		return !PlayerProfile.isPremium || AccessManager.IsOnFreeTrial;
	}
}
