// Stand-in for the Amazon In-App Purchasing Unity plugin v1 (renamed ProjectParadise.Purchasing): the store requests.
// The Amazon store is not available on a desktop: item data requests fail, purchases fail (unpaid), the user id is empty.
namespace ProjectParadise.Purchasing
{
	public class AmazonIAP
	{
		public const string NOT_AVAILABLE = "store not available";

		public static void initiateGetUserIdRequest()
		{
			AmazonIAPManager.GetUserIdResponse(string.Empty);
		}

		public static void initiateItemDataRequest(string[] skus)
		{
			AmazonIAPManager.ItemDataRequestFailed();
		}

		public static void initiatePurchaseRequest(string sku)
		{
			AmazonIAPManager.PurchaseFailed(NOT_AVAILABLE);
		}
	}
}
