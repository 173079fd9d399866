/*
 * Declares what a store payment manager offers: setup with an observer, native payment observer
 * registration, product requests, starting a payment and finishing a transaction.
 */
namespace ValnoVia.KPay
{
	public interface IKPayMgr
	{
		void InitWithObserver(IKPayObserver observer, bool dontDestroyOnLoad = true);
		void Destory();
		void InitAwake();
		void AddNativePaymentObserver();
		void RemoveNativePaymentObserver();
		void RequestProducts(string[] ids);
		void AddPayment(string productid, int quantity, string externalTrkid, string payoutid);
		void FinishTransaction(string transactionId);
	}
}
