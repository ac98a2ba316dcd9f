/*
 * Purchase screen for the intro flow that labels a yearly and a monthly subscription and shows the
 * yearly saving as a percent rounded to tens. Assigning Products refreshes the labels at once.
 */
using System.Collections.Generic;
using Peldevio;
using Peldevio.Monetization;
using UnityEngine;
using UnityEngine.UI;

public class IntroPurchaseScreen : BasicPurchaseScreen
{
    private List<IProduct> products;
    private PurchaseScreenController controller;

    [SerializeField]
    private Text yearlyTag;

    [SerializeField]
    private Text monthlyTag;

    public override List<IProduct> Products
	{
		get
		{
            // Creates an empty list on first read, so callers never get null.
            if (products == null)
			{
				products = new List<IProduct>();
			}
			return products;
		}
		set
		{
			products = value;
			ParseButtonTexts();
		}
	}
    public override PurchaseScreenController Controller
	{
		get
		{
			return controller;
		}
		set
		{
			controller = value;
		}
	}

	public override void PurchaseAtIndex(int i)
	{
		base.PurchaseAtIndex(i);
	}

	public override void ParseButtonTexts()
    {
        // Labels no more products than there are purchase buttons.
        int stop = Products.Count > purchaseButtons.Length ? purchaseButtons.Length : Products.Count;
        decimal monthly = new decimal(0);
        decimal yearly = new decimal(0);
        for (int i = 0; i < stop; i++)
        {
            // Any period other than yearly is treated as monthly, and a later product with the
            // same period overwrites the earlier label.
            IAutorenewableProduct item = Products[i] as IAutorenewableProduct;
            if (item.Period == SubscriptionPeriod.Yearly)
            {
                yearly = item.Price;
                yearlyTag.text = item.PriceString + " / year";
            }
            else
            {
                monthly = item.Price;
                monthlyTag.text = item.PriceString + " / month";
            }
        }
        // Both prices must be non-zero, so the discount label is left unchanged when either period
        // is missing.
        if (discount != null && yearly != new decimal(0) && monthly != new decimal(0))
        {
			// 100 * (1 - 2.99/(12 * 1.99)) = 87%
			int value = (int)(new decimal(100) * (new decimal(1) - yearly / (new decimal(12) * monthly)));
			// Rounds to the nearest ten: 87 gives mod 7, then 80, then 90; 84 stays at 80.
			int mod = value % 10;
			int newValue = value - mod;
			if (mod >= 5)
			{
				newValue += 10;
			}
            discount[0].text = "-" + newValue.ToString() + "%";
        }
	}
}
