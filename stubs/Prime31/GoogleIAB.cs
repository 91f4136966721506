// Stands in for Prime31's Google Play billing plug-in. It answers unpaid: a purchase fails and
// nothing is owned unless a test sets PurchasesSucceed or adds to OwnedPurchases.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class GoogleIAB
{
	const string PackageName = "com.brirorio.ztatiq";
	public static bool PurchasesSucceed;
	public static List<GooglePurchase> OwnedPurchases = new List<GooglePurchase>();

	public static void init(string publicKey)
	{
		Debug.Log("GoogleIAB: init");
		GoogleIABManager.BillingSupported();
	}

	public static void queryInventory(string[] skus)
	{
		Debug.Log("GoogleIAB: query inventory " + string.Join(", ", skus));
		GoogleIABManager.QueryInventorySucceeded(new List<GooglePurchase>(OwnedPurchases),
			skus.Select(s => new GoogleSkuInfo(s)).ToList());
	}

	/// <summary>
	/// Prime31 reports purchase results later through the store's callbacks; this stub raises the
	/// events before purchaseProduct returns, and the signature is the text "unsigned".
	/// </summary>
	public static void purchaseProduct(string sku)
	{
		Debug.Log("GoogleIAB: purchase " + sku);
		if (!PurchasesSucceed) {
			GoogleIABManager.PurchaseFailed("Purchase not paid");
			return;
		}
		var purchase = new GooglePurchase(PackageName, sku, GooglePurchase.GooglePurchaseState.Purchased);
		OwnedPurchases.Add(purchase);
		string data = MiniJSON.Json.Serialize(new Dictionary<string, object> {
			{ "packageName", PackageName }, { "productId", sku }, { "purchaseState", 0 } });
		GoogleIABManager.PurchaseCompleteAwaitingVerification(data, "unsigned");
		GoogleIABManager.PurchaseSucceeded(purchase);
	}

	public static void unbindService() { Debug.Log("GoogleIAB: unbind service"); }

	public static void Reset()
	{
		PurchasesSucceed = false;
		OwnedPurchases.Clear();
		GoogleIABManager.Reset();
	}
}
