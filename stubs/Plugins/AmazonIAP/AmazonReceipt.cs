// Stand-in for the Amazon In-App Purchasing Unity plugin v1 (renamed ProjectParadise.Purchasing): a purchase receipt.
namespace ProjectParadise.Purchasing
{
	public class AmazonReceipt
	{
		public string sku;
		public string type;
		public string token;
		public string subscriptionStartDate;
		public string subscriptionEndDate;
	}
}
