// Stands in for Prime31's Google Play billing plug-in: a purchase owned by the player.
public class GooglePurchase
{
	public enum GooglePurchaseState { Purchased }

	public string packageName;
	public string productId;
	public GooglePurchaseState purchaseState;

	public GooglePurchase(string packageName, string productId, GooglePurchaseState purchaseState)
	{
		this.packageName = packageName;
		this.productId = productId;
		this.purchaseState = purchaseState;
	}

	public override string ToString()
	{
		return "GooglePurchase " + packageName + " " + productId + " " + purchaseState;
	}
}
