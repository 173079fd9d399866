// Stand-in for the Privetor SODA rewards SDK (a renamed vendor SDK): a store purchase to log as revenue.
namespace Privetor
{
	public class PrivetorTransactionData
	{
		public string PackageName;
		public string OrderId;
		public string ProductId;
		public string DeveloperPayload;
		public string PurchaseTime;
		public string PurchaseState;
		public string PurchaseToken;
	}
}
