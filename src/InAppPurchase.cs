/*
 * Runs one Google Play billing purchase as a chain of event callbacks. Buy attaches every handler,
 * shows a progress dialog and initializes billing. Billing support triggers an inventory query,
 * which either finds the product already bought or starts the purchase. On success the handlers
 * are unhooked, the service is unbound and the stored callback gets true. Every failure goes
 * through Error, which unhooks the handlers, shows an alert and reports false once the alert is
 * dismissed.
 */
using UnityEngine;
using System.Collections.Generic;

public class InAppPurchase : MonoBehaviour
{
	private System.Action<bool> m_Callback;
	private string m_ProductId;
	private bool isRestore;

	public const string UnlockContinueProductId = "com.brirorio.ztatiq.unlock_continue";
	string googleKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
	string[] productIds = new string[]{
		"com.brirorio.ztatiq.unlock_continue",
	};

	private void InitEvents()
	{
		GoogleIABManager.billingSupportedEvent += AndroidBillingSupported;
		GoogleIABManager.billingNotSupportedEvent += AndroidBillingNotSupported;
		GoogleIABManager.queryInventorySucceededEvent += AndroidQueryInventorySucceeded;
		GoogleIABManager.queryInventoryFailedEvent += AndroidQueryInventoryFailed;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += AndroidPurchaseCompleteAwaitingVerification;
		GoogleIABManager.purchaseSucceededEvent += AndroidPurchaseSucceeded;
		GoogleIABManager.purchaseFailedEvent += AndroidPurchaseFailed;
		GoogleIABManager.consumePurchaseSucceededEvent += AndroidConsumeSucceeded;
		GoogleIABManager.consumePurchaseFailedEvent += AndroidConsumeFailed;
	}

	/// <summary>
	/// Must detach exactly the handlers InitEvents attaches; any handler left attached would keep
	/// reacting to later billing events.
	/// </summary>
	private void ShutdownEvents()
	{
		GoogleIABManager.billingSupportedEvent -= AndroidBillingSupported;
		GoogleIABManager.billingNotSupportedEvent -= AndroidBillingNotSupported;
		GoogleIABManager.queryInventorySucceededEvent -= AndroidQueryInventorySucceeded;
		GoogleIABManager.queryInventoryFailedEvent -= AndroidQueryInventoryFailed;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= AndroidPurchaseCompleteAwaitingVerification;
		GoogleIABManager.purchaseSucceededEvent -= AndroidPurchaseSucceeded;
		GoogleIABManager.purchaseFailedEvent -= AndroidPurchaseFailed;
		GoogleIABManager.consumePurchaseSucceededEvent -= AndroidConsumeSucceeded;
		GoogleIABManager.consumePurchaseFailedEvent -= AndroidConsumeFailed;
		GoogleIAB.unbindService();
	}

	void AndroidBillingSupported()
	{
		GoogleIAB.queryInventory(productIds);
	}
	
	void AndroidBillingNotSupported(string error)
	{
		EtceteraAndroid.hideProgressDialog();
		Error("Google Play Billing is not supported.");
		FlurryHelper.LogEvent("iap", "type", "no_google_billing", false);
	}
	
	/// <summary>
	/// A purchase counts as owned only when the package, the product id and the Purchased state all
	/// match. The first match ends the flow as a success with no new purchase, and other products
	/// in the inventory are ignored.
	/// </summary>
	void AndroidQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		EtceteraAndroid.hideProgressDialog();

	    foreach (var purchase in purchases) 
		{
	       // item is owned, nothing further to do
			if (purchase.packageName == Bundle.Id && purchase.productId == m_ProductId && purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased) {
				AndroidPurchaseSucceeded(purchase);
				return;
			}
	    }

		// no purchases found so initiate a purchase
		GoogleIAB.purchaseProduct(m_ProductId);
	}
	
	void AndroidQueryInventoryFailed(string error)
	{
		EtceteraAndroid.hideProgressDialog();
		Error("Unable to connect to the Google Play server.");
		FlurryHelper.LogEvent("iap", "type", error, false);
	}
	
	void AndroidPurchaseCompleteAwaitingVerification(string purchaseData, string signature)
	{
		Debug.Log("purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature);
		EtceteraAndroid.showProgressDialog( string.Empty, "Verifying your purchase..." );
	}
	
	/// <summary>
	/// Also reached directly from the inventory query for an owned product, so the callback gets
	/// true both for a new purchase and for one made earlier.
	/// </summary>
	void AndroidPurchaseSucceeded(GooglePurchase purchase)
	{
		Debug.Log(purchase);
		EtceteraAndroid.hideProgressDialog();

		ShutdownEvents();
		GoogleIAB.unbindService();

		m_Callback(true);
	}
	
	void AndroidPurchaseFailed(string error)
	{
		EtceteraAndroid.hideProgressDialog();
		Error("Please try again later.");
		FlurryHelper.LogEvent("iap", "type", error, false);
	}
	
	/// <summary>
	/// After a consumed purchase, the same product is bought again.
	/// </summary>
	void AndroidConsumeSucceeded(GooglePurchase purchase)
	{
		GoogleIAB.purchaseProduct(m_ProductId);
	}
	
	void AndroidConsumeFailed(string error)
	{
		Error(error);
	}

	public void Restore(System.Action<bool> callback)
	{
		isRestore = true;

		InitEvents();

		m_Callback = callback;
		m_ProductId = null;
	}

	public void Shutdown()
	{
		ShutdownEvents();
	}

	public void Buy(string productId, System.Action<bool> callback)
	{
		isRestore = false;

		InitEvents();

		m_Callback = callback;
		m_ProductId = productId;

		EtceteraAndroid.showProgressDialog( string.Empty, "Connecting to Google Play server..." );
		GoogleIAB.init(googleKey);
	}

	/// <summary>
	/// The callback is not invoked here but from the dismiss handler, so the caller learns of the
	/// failure only after the user closes the alert.
	/// </summary>
	private void Error(string error)
	{
		ShutdownEvents();
		Native.Alert("Purchase Failed", error, OnErrorDialogDismiss);
	}

	private void OnErrorDialogDismiss()
	{
		m_Callback(false);
	}
}
