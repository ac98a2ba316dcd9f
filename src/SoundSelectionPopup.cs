/*
 * Shows the stored sound preference as a row of toggles, with toggle i matching preference value
 * i. Enter syncs the toggles from the profile, the profile change event keeps them in sync while
 * subscribed, and SetSolnetorSound writes a new value.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class SoundSelectionPopup : StateBehaviour
{
	public Toggle[] solnetorToggles;
	public ToggleGroup solnetorToggleGroup;

	void Start()
	{
		PlayerProfile.nameToUpdateEvent["solnetor_sound"] += OnSolnetorSoundChanged;
    }

	void OnDestroy()
	{
		PlayerProfile.nameToUpdateEvent["solnetor_sound"] -= OnSolnetorSoundChanged;
	}

	void OnSolnetorSoundChanged(string name, int value)
	{
		for (int i = 0; i < solnetorToggles.Length; ++i)
		{
			solnetorToggles[i].Set(i == value, false);
		}
	}

	public override void Enter()
	{
		int index = PlayerProfile.GetProperty("solnetor_sound", (int)SolnetorController.Sound.Free);

		for (int i = 0; i < solnetorToggles.Length; ++i)
		{
			solnetorToggles[i].Set(i == index, false);
		}
	}

	public void SetSolnetorSound(int index)
	{
		PlayerProfile.SetProperty("solnetor_sound", index);
	}
}
