/*
 * Holds a guitar code, its issuer and a discount-price flag as static secure persistent values.
 * Each property setter and the grant and deny methods change a value and then persist it through
 * StoreValue. Data reads or writes all three at once, keyed by each value's storage key. Update
 * applies an incoming dictionary through the Data setter, which does not call StoreValue.
 */
using System;
using System.Collections.Generic;
using Peldevio.Persistence;
using UnityEngine;

public class GuitarCodeManager : PersistentStoreManager
{
	private static SecurePersistentValue<string> guitarCodeCode = new SecurePersistentValue<string>("GUITARCODE_CODE");

	private static SecurePersistentValue<string> guitarCodeIssuer = new SecurePersistentValue<string>("GUITARCODE_ISSUER");

	private static SecurePersistentValue<bool> canUseDiscountPrices = new SecurePersistentValue<bool>("CanUseDiscountPrices");

	public static Action<string> onIssuerChanged;

	public static bool _reEngagementOffer = false;

	public static string GuitarCodeCode
	{
		get
		{
			return GuitarCodeManager.guitarCodeCode.Value;
		}
		set
		{
			GuitarCodeManager.guitarCodeCode.Value = value;
			PersistentStoreManager.StoreValue<string>(GuitarCodeManager.guitarCodeCode, null);
		}
	}

	public static string GuitarCodeIssuer
	{
		get
		{
			return GuitarCodeManager.guitarCodeIssuer.Value;
		}
		set
		{
			// Setting the same issuer again does nothing: no event fires and nothing is written.
			if (value != GuitarCodeManager.guitarCodeIssuer.Value)
			{
				GuitarCodeManager.guitarCodeIssuer.Value = value;
				if (GuitarCodeManager.onIssuerChanged != null)
				{
					// Listeners run before the new issuer is persisted.
					GuitarCodeManager.onIssuerChanged(value);
				}
				PersistentStoreManager.StoreValue<string>(GuitarCodeManager.guitarCodeIssuer, null);
			}
		}
	}

	public static bool IsGuitarCodeUser
	{
		get
		{
			// Any non-empty code counts, and null or an empty string both mean no code.
			return GuitarCodeManager.GuitarCodeCode != null && GuitarCodeManager.GuitarCodeCode != string.Empty;
		}
	}

	public static bool CanUseDiscountPrices
	{
		get
		{
			return GuitarCodeManager.canUseDiscountPrices.Value;
		}
		set
		{
			GuitarCodeManager.canUseDiscountPrices.Value = value;
			PersistentStoreManager.StoreValue<bool>(GuitarCodeManager.canUseDiscountPrices, null);
		}
	}

	public static void GrantAccessToDiscountPrices()
	{
		// Same effect as setting CanUseDiscountPrices to true.
		GuitarCodeManager.canUseDiscountPrices.Value = true;
		PersistentStoreManager.StoreValue<bool>(GuitarCodeManager.canUseDiscountPrices, null);
	}

	public static void DenyAccessToDiscountPrices()
	{
		GuitarCodeManager.canUseDiscountPrices.Value = false;
		PersistentStoreManager.StoreValue<bool>(GuitarCodeManager.canUseDiscountPrices, null);
	}

	public static bool IsBrandedCodeUser
	{
		get
		{
			// True only for a code holder whose issuer differs from one fixed issuer name; a code
			// holder with no issuer set also counts.
			return GuitarCodeManager.GuitarCodeIssuer != "Mellevel" && GuitarCodeManager.IsGuitarCodeUser;
		}
	}

	public static Dictionary<string, object> Data
	{
		get
		{
			return new Dictionary<string, object>
			{
				{
					GuitarCodeManager.guitarCodeCode.Key,
					GuitarCodeManager.guitarCodeCode.Value
				},
				{
					GuitarCodeManager.guitarCodeIssuer.Key,
					GuitarCodeManager.guitarCodeIssuer.Value
				},
				{
					GuitarCodeManager.canUseDiscountPrices.Key,
					GuitarCodeManager.canUseDiscountPrices.Value
				}
			};
		}
		set
		{
			// Keys absent from the dictionary leave their values unchanged, and a value of the
			// wrong type makes the cast throw.
			if (value.ContainsKey(GuitarCodeManager.guitarCodeCode.Key))
			{
				GuitarCodeManager.guitarCodeCode.Value = (string)value[GuitarCodeManager.guitarCodeCode.Key];
			}
			if (value.ContainsKey(GuitarCodeManager.guitarCodeIssuer.Key))
			{
				GuitarCodeManager.guitarCodeIssuer.Value = (string)value[GuitarCodeManager.guitarCodeIssuer.Key];
			}
			if (value.ContainsKey(GuitarCodeManager.canUseDiscountPrices.Key))
			{
				GuitarCodeManager.canUseDiscountPrices.Value = (bool)value[GuitarCodeManager.canUseDiscountPrices.Key];
			}
		}
	}

	public static void Update(Dictionary<string, object> data)
	{
		Utility.Log.Message("GuitarCodeManager: Updating from data...");
		GuitarCodeManager.Data = data;
	}
}
