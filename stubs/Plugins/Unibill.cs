// Stand-in for Unibill (in-app billing): items from Resources "unibillInventory.json"; a purchase answers unpaid (the player cancels the store's dialog) unless a test sets Unibiller.TestAnswersPaid.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Unibill
{
	public enum UnibillError { }
}

public enum UnibillState { SUCCESS }

public enum PurchaseFailureReason { UserCancelled }

public class PurchasableItem
{
	public string Id;
	public string LocalId;
	public string name;
	public string isoCurrencySymbol;
	public decimal priceInLocalCurrency;
}

public class PurchaseEvent
{
	public PurchasableItem PurchasedItem;
	public string Receipt;
}

public class PurchaseFailedEvent
{
	public PurchasableItem PurchasedItem;
	public PurchaseFailureReason Reason;
}

public static class Unibiller
{
	// Only a test sets this: then initiatePurchase answers paid.
	public static bool TestAnswersPaid = false;

	public static PurchasableItem[] AllPurchasableItems = new PurchasableItem[0];
	public static Unibill.UnibillError[] Errors = new Unibill.UnibillError[0];

	public static event Action<UnibillState> onBillerReady;
	public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
	public static event Action<PurchaseFailedEvent> onPurchaseFailed;
	public static event Action<bool> onTransactionsRestored;

	/// <summary>
	/// Counts live only in memory, so each run starts with none bought; Unibill keeps purchase
	/// records across runs of the game.
	/// </summary>
	static Dictionary<string, int> m_PaidCounts = new Dictionary<string, int>();

	// The inventory is a JSON array of { "id", "name", "price", "currency" }.
	public static void Initialise()
	{
		TextAsset inventory = (TextAsset)Resources.Load("unibillInventory.json");
		List<PurchasableItem> items = new List<PurchasableItem>();
		using (JsonDocument doc = JsonDocument.Parse(inventory.bytes))
		{
			foreach (JsonElement e in doc.RootElement.EnumerateArray())
			{
				string id = e.GetProperty("id").GetString();
				items.Add(new PurchasableItem { Id = id, LocalId = id, name = e.GetProperty("name").GetString(),
					isoCurrencySymbol = e.GetProperty("currency").GetString(), priceInLocalCurrency = e.GetProperty("price").GetDecimal() });
			}
		}
		AllPurchasableItems = items.ToArray();
		Debug.Log("Unibiller.Initialise: " + AllPurchasableItems.Length + " items");
		if (onBillerReady != null) onBillerReady(UnibillState.SUCCESS);
	}

	public static void initiatePurchase(PurchasableItem item, string developerPayload)
	{
		Debug.Log("Unibiller.initiatePurchase: " + item.Id + (TestAnswersPaid ? " (paid)" : " (not paid)"));
		if (!TestAnswersPaid)
		{
			if (onPurchaseFailed != null) onPurchaseFailed(new PurchaseFailedEvent { PurchasedItem = item, Reason = PurchaseFailureReason.UserCancelled });
			return;
		}
		m_PaidCounts[item.Id] = GetPurchaseCount(item) + 1;
		if (onPurchaseCompleteEvent != null) onPurchaseCompleteEvent(new PurchaseEvent { PurchasedItem = item, Receipt = "test-receipt-" + item.Id });
	}

	public static int GetPurchaseCount(PurchasableItem item)
	{
		int count;
		return m_PaidCounts.TryGetValue(item.Id, out count) ? count : 0;
	}

	public static void restoreTransactions()
	{
		Debug.Log("Unibiller.restoreTransactions");
		if (onTransactionsRestored != null) onTransactionsRestored(true);
	}
}
