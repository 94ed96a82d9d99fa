// Stands in for Unibill (in-app purchases): no store is reachable, so the catalogue is listed but every purchase fails unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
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
	public string Receipt;
}

public static class Unibiller
{
	static List<PurchasableItem> items = new List<PurchasableItem>();

	public static bool Initialised { get; private set; }
	public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
	public static event Action<PurchasableItem> onPurchaseCancelled;
	public static event Action<PurchasableItem> onPurchaseDeferred;
	public static event Action<PurchasableItem> onPurchaseFailed;

	public static PurchasableItem[] AllConsumablePurchasableItems
	{
		get { return items.Where(i => i.PurchaseType == PurchaseType.Consumable).ToArray(); }
	}

	/// <summary>
	/// Reads the catalogue from the resource "unibillInventory" (a text asset holding
	/// {"items":[{"id":..., "purchaseType":"Consumable", "name":..., "price":0.99, "localizedPrice":"$0.99"}]})
	/// plus the runtime items given; with no catalogue, billing stays uninitialised.
	/// </summary>
	public static void Initialise(IList<PurchasableItem> runtimeProducts = null)
	{
		items = new List<PurchasableItem>();
		TextAsset inventory = Resources.Load<TextAsset>("unibillInventory");
		if (inventory != null)
		{
			foreach (JToken i in JObject.Parse(inventory.text)["items"])
			{
				items.Add(new PurchasableItem
				{
					Id = (string)i["id"],
					name = (string)i["name"] ?? (string)i["id"],
					PurchaseType = (PurchaseType)Enum.Parse(typeof(PurchaseType), (string)i["purchaseType"] ?? "Consumable"),
					priceInLocalCurrency = (decimal?)i["price"] ?? 0,
					localizedPriceString = (string)i["localizedPrice"] ?? "",
					AvailableToPurchase = true,
				});
			}
		}
		if (runtimeProducts != null) items.AddRange(runtimeProducts);
		Initialised = items.Count > 0;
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
