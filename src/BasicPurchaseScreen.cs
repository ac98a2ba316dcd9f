#pragma warning disable 0618

using System;
using System.Collections.Generic;
using Peldevio;
using Peldevio.Monetization;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class BasicPurchaseScreen : MonoBehaviour, IPurchaseScreen
{
	private PurchaseScreenController controller;
	private PurchaseWindowContext context;
	[SerializeField] Dictionary<string, string> textAssets;
	List<IProduct> products;

	[SerializeField]
	public Text[] purchaseButtons;

	[SerializeField]
	public Text perMonth;

	[SerializeField]
	public Text[] discount;

	[SerializeField]
	public GameObject processingIndicator;

	[SerializeField]
	public GameObject[] storeControls;

	//target the purchase screen controller
	public virtual PurchaseScreenController Controller
	{
		get{ return controller;}
		set{ controller = value;  }

	}

    public PurchaseWindowContext Context
    {
        get { return context; }
        set { context = value; }
    }

    public Dictionary<string, string> TextAssets
	{
		get{ if(textAssets == null) {textAssets = new Dictionary<string, string>();} return textAssets; }
		set{ textAssets = value;  }
	}

	#region improvization:

	/// <summary>
	/// Improvs on purchase buttons, i.e. assigns data to it and enables disable it.
	/// </summary>
	///
	public virtual List<IProduct> Products
	{
		get{ if(products == null) {products = new List<IProduct>();} return products; }
		set{ products = value; ParseButtonTexts();}
	}

	public virtual void PurchaseAtIndex(int i)
	{
		if(i < Products.Count)
		{
			Controller.Purchase(Products[i].StoreId);

			Dictionary<string, object> purchaseParams = new Dictionary<string, object>()
				{
					{"action", "purchase_selected"},
					{"purchase_type", typeof(ISubscriptionProduct).IsAssignableFrom(Products[i].GetType()) ? "subscription" : "invalid_product" } // still there can be invalid product
				};

			if(typeof(IAutorenewableProduct).IsAssignableFrom(Products[i].GetType()))
			{
				purchaseParams.Add( ((IAutorenewableProduct)Products[i]).Period == SubscriptionPeriod.Monthly? "price_monthly" : "price_yearly" , Products[i].Price);
			}

			AnalyticsReport("purchase_offer", purchaseParams);
		}
	}

    public void RestorePurchases()
    {
        Controller.RestorePurchases();
	}

	/// <summary>
	/// Do some kind of graphic effect when the purchasing process is in effect.
	/// </summary>
	public void RestoringPurchases()
	{
		Debug.Log( this.transform.name+ ":Processing()");
		ShowButtons(false,true);
	}

	/// <summary>
	/// Do some kind of graphic effect when the purchasing process is in effect.
	/// </summary>
	public void Processing(IProduct product)
	{
		Debug.Log( this.transform.name+ ":Processing()");
		ShowButtons(false,true);
	}

	/// <summary>
	/// Callback when the purchase is successfully done.
	/// </summary>
	public void PurchaseSucceeded(Peldevio.Monetization.Internal.IPurchase purchase, IProduct product)
	{
		//change graphic / button / notification when the purchase is successfully done.
		Dictionary<string, object> purchaseParams = new Dictionary<string, object>()
			{
				{"action", "purchase_succeeded"},
			};

		AnalyticsReport("purchase_offer", purchaseParams);

		ShowButtons();
	}

	public void RestorePurchasesSucceeded()
	{
        //change graphic / button / notification when the purchase is successfully done.
        ShowButtons();
	}

	/// <summary>
	/// Callback when the purchase is failed to do.
	/// </summary>
	public void PurchaseFailed(IProduct product, PurchasingError error)
	{
		//change graphic / button / notification when the purchase is  failed.
		Dictionary<string, object> purchaseParams = new Dictionary<string, object>()
			{
				{"action", error.ToString()},
			};

		AnalyticsReport("purchase_offer", purchaseParams);

		ShowButtons();
	}

	public void RestorePurchasesFailed()
    {
        Debug.Log( this.transform.name+ ":RestorePurchaseFailed()");
        //change graphic / button / notification when the purchase is  failed.
        ShowButtons();
    }
    

	/// <summary>
	/// Enable / Disable purchase buttons.
	/// </summary>
	private void ShowButtons(bool showButton = true, bool showProcessingIndicator = false)
	{
		processingIndicator.SetActive(showProcessingIndicator);
		foreach(var control in storeControls)
		{
			control.SetActive(showButton);
            if(control.name == "RestorePurchases")
            {
                control.SetActive(false);
            }
        }
	}


	#endregion improvization

	public void AnalyticsReport(string eventType = "generic", Dictionary<string, object> parameters = null)
	{
		if(parameters == null)
		{
			parameters = new Dictionary<string, object>();
		}

		parameters.Add("trigger_type", Context != null ? Context.triggerType == TriggerType.CallToAction ? "call_to_action" : "impostor" : "not_available");
		parameters.Add("trigger_source", Context != null ? Context.triggerSource : "not_available");

		if(eventType != "generic")
		{
			Controller.ReportPurchaseAnalytics(eventType, parameters);
		}
	}

	public void Close()
	{
		Controller.Close();
	}

	public void DestroyOverlay()
	{
		Controller.DestroyOverlay();
	}

    public void ScreenOpened()
    {
        Dictionary<string, object> purchaseParams = new Dictionary<string, object>()
        {
          {"action", "begin"},
        };
        AnalyticsReport("purchase_offer", purchaseParams);
    }

    public virtual void ParseButtonTexts()
    {
		int count = Products.Count > purchaseButtons.Length ? purchaseButtons.Length : Products.Count;

		decimal yearPrice = 0;
		decimal monthPrice = 0;

		for(int j = 0; j < count; j++)
        {
			IAutorenewableProduct product = Products[j] as IAutorenewableProduct; //assuming so
			purchaseButtons[j].text =  product.PriceString;

			if(product.Period == SubscriptionPeriod.Yearly && perMonth != null)
			{
				perMonth.text = "( " + product.Currency + " " + (product.Price / 12).ToString("0.00") + "/"+ LocalizationFromScriptUtil.TryGetLocalizationForTerm("Time_Month", "month") +" )";
				yearPrice = product.Price;
			}
			else
			{
				monthPrice = product.Price;
			}
        }

		// NOTE only see for the second item
		if(discount != null && yearPrice != 0 && monthPrice != 0)
		{
			var value = (int) (100 * (1 - yearPrice / (12 * monthPrice) ));

			var lastDigit = value % 10;
			var rounded = value - lastDigit;
			if(lastDigit >= 5)
			{
				rounded += 10;
			}

			discount[0].text = "-" + rounded.ToString() + "%";
		}
    }
}
