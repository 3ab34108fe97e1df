/*
 * A Unity component that starts Unibill purchasing when it starts up, provided the inventory
 * resource exists, and otherwise deactivates its own GameObject. Its handlers are attached before
 * Initialise, so the ready, restore, failure and purchase callbacks are already in place when
 * Unibill reports back. Completed purchases are logged to Facebook App Events and then handed to
 * Game.Instance.Main.
 */
using UnityEngine;
using Parse;
using System.Collections.Generic;
using Unibill;

[AddComponentMenu("Unibill/UnibillDemo")]
public class CUnibillMain : MonoBehaviour{
	
	/// <summary>
	/// Set in the Unity inspector; when true, onBillerReady asks Unibill to restore earlier
	/// transactions.
	/// </summary>
	public bool m_RestoreTransactions;
	private PurchasableItem[] items;
	
	void Start() {
		Debug.Log("Unibill Start");
		// If no inventory has been defined, disable ourselves
		if(Resources.Load("unibillInventory.json")==null) {
			Debug.LogError("You must define your purchasable inventory within the inventory editor!");
			gameObject.SetActive(false);
		}else{
			// Subscribe to relevant events
			Unibiller.onBillerReady += onBillerReady;
			Unibiller.onTransactionsRestored += onTransactionsRestored;
			Unibiller.onPurchaseFailed += onFailed;
		    Unibiller.onPurchaseCompleteEvent += onPurchased;
			
			Debug.Log("UniBill before Init");
			Unibiller.Initialise();
			Debug.Log("UniBill Init called");
		}
	}
	
	private void onBillerReady(UnibillState state) {
		Debug.Log("UniBill ready: "+state);
		
		for(int i=0;i<Unibiller.Errors.Length;i++) {
			Util.Log(this, "Errors: " + Unibiller.Errors[i]);
		}

		if(m_RestoreTransactions) {
			Util.Log(this, "Restoring Transactions Flag Set");
			Unibiller.restoreTransactions();
		}
	}
	
	private void onTransactionsRestored(bool success) { 
		Debug.Log("Transactions restored.");
	}
	
	private void onPurchased(PurchaseEvent e) {
		// Any exception while reading the price or sending the analytics event is swallowed, so
		// PuchaseSuccesfully below still runs for the purchase.
		try {
			string currency = e.PurchasedItem.isoCurrencySymbol;
			float amount = (float)e.PurchasedItem.priceInLocalCurrency;
			string itemId = e.PurchasedItem.LocalId;
			Debug.Log("CUnibillMain | onPurchased | Item: " + itemId + " | Amount: " + amount.ToString() + " | Currency: " + currency);
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters["mygame_packagename"] = itemId;
			FB.AppEvents.LogPurchase(amount, currency, parameters);
		} catch (System.Exception) {
		}
		Game.Instance.Main.PuchaseSuccesfully(e);
	}
	
	private void onCancelled(PurchasableItem item) {
		Game.Instance.Main.CancelledPurchase(item);
	}
	
	private void onFailed(PurchaseFailedEvent e) {
		Game.Instance.Main.FailedPurchase(e);
	}	
	
	public void Update() {
	}
}
