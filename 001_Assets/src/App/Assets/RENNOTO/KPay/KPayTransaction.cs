/*
 * Holds one store transaction as public string fields plus an integer error code; ToString
 * serializes the whole object with Newtonsoft.Json, so every public field appears in the text.
 */
namespace ValnoVia.KPay
{
	public class KPayTransaction
	{
		public string productIdentifier;
		public string transactionIdentifier;
		public string purchaseData;
		public string dataSignature;
		public string externalTrkid;
		public string payoutid;
		public string type;
		public string startDate;
		public string endDate;
		public string base64EncodedTransactionReceipt;
		public int error_code;

		public override string ToString()
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(this);
		}
	}
}
