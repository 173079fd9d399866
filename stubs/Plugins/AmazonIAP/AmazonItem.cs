// Stand-in for the Amazon In-App Purchasing Unity plugin v1 (renamed ProjectParadise.Purchasing): a product of the store.
namespace ProjectParadise.Purchasing
{
	public class AmazonItem
	{
		public string sku;
		public string title;
		public string price;
		public string description;
		public string type;
	}
}
