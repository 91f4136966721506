// Stands in for Prime31's Google Play billing plug-in: the store's details of one product id.
public class GoogleSkuInfo
{
	public string productId;

	public GoogleSkuInfo(string productId) { this.productId = productId; }
}
