// Stands in for Unibill (in-app purchases): no store is reachable, so billing never becomes ready and every purchase fails unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Uniject
{
	public interface IStorage
	{
		int GetInt(string key, int defaultValue);
		void SetInt(string key, int value);
		string GetString(string key, string defaultValue);
		void SetString(string key, string value);
	}
}

public enum PurchaseType { Consumable, NonConsumable, Subscription }

public class PurchasableItem
{
	public string Id;
	public string name;
	public PurchaseType PurchaseType;
	public string localizedPriceString;
	public decimal priceInLocalCurrency;
	public bool AvailableToPurchase;
}

public class PurchaseEvent
{
	public PurchasableItem PurchasedItem;
}

public static class Unibiller
{
	static List<PurchasableItem> items = new List<PurchasableItem>();

	public static bool Initialised { get { return false; } }
	public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
	public static event Action<PurchasableItem> onPurchaseCancelled;
	public static event Action<PurchasableItem> onPurchaseDeferred;
	public static event Action<PurchasableItem> onPurchaseFailed;

	public static PurchasableItem[] AllConsumablePurchasableItems
	{
		get { return items.Where(i => i.PurchaseType == PurchaseType.Consumable).ToArray(); }
	}

	/// <summary>Takes the products to offer; the store cannot be reached, so billing does not become ready.</summary>
	public static void Initialise(IList<PurchasableItem> runtimeProducts = null)
	{
		items = runtimeProducts != null ? new List<PurchasableItem>(runtimeProducts) : new List<PurchasableItem>();
	}

	/// <summary>The store is out of reach: the purchase fails and nothing is paid or granted.</summary>
	public static void initiatePurchase(string purchasableId, string developerPayload)
	{
		PurchasableItem item = items.FirstOrDefault(i => i.Id == purchasableId);
		Debug.Log("Unibiller: purchase of " + purchasableId + " failed, billing is unavailable");
		if (onPurchaseFailed != null) onPurchaseFailed(item);
	}
}

/// <summary>Follows the outcome of purchases.</summary>
public class BillingListener
{
	public BillingListener()
	{
		Unibiller.onPurchaseCompleteEvent += e => Debug.Log("Purchase complete: " + e.PurchasedItem.Id);
		Unibiller.onPurchaseFailed += i => Debug.Log("Purchase failed: " + (i != null ? i.Id : "unknown item"));
	}
}
