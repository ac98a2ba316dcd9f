/*
 * Drives a restore-purchases button: pressing it asks PurchasingManager to restore, and the button
 * is re-enabled with its normal label when restore processing succeeds or fails.
 */
using UnityEngine;
using UnityEngine.UI;
using Peldevio.Monetization;

public class RestorePurchasesTab : MonoBehaviour
{
	public Button restorePurchasesButton;
	public Text restorePurchasesText;

	void Start()
	{
		// Listeners are removed in OnDestroy so the static events do not call into a destroyed
		// tab.
		PurchasingManager.OnRestoreProcessingSucceeded.AddListener(EnableRestoreButton);
		PurchasingManager.OnPurchaseRestoredFailed.AddListener(EnableRestoreButton);
	}

	void OnDestroy()
	{
		PurchasingManager.OnRestoreProcessingSucceeded.RemoveListener(EnableRestoreButton);
		PurchasingManager.OnPurchaseRestoredFailed.RemoveListener(EnableRestoreButton);
	}

	public void RestorePurchasesPressed()
	{
		PurchasingManager.RestorePurchases();
	}

	public void IndicateWorkingOnRestore()
	{
		restorePurchasesButton.interactable = false;
		restorePurchasesText.text = "RESTORING...";
	}

	public void EnableRestoreButton()
	{
		restorePurchasesButton.interactable = true;
		restorePurchasesText.text = "RESTORE PURCHASES";
	}
}
