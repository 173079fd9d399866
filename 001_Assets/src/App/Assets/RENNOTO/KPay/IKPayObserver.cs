/*
 * Lists the callbacks a payment manager reports through: the store user id, the product list or
 * its failure, and purchases that failed, were canceled or await confirmation.
 */
namespace ValnoVia.KPay
{
	public interface IKPayObserver
	{
		void storeUserIdReceived(string param);
		void productListReceived(KPayProduct[] allProducts);
		void productListRequestFailed(string error);
		void purchaseFailedError(string error);
		void purchaseCanceled(KPayTransaction transaction);
		void purchaseFailed(KPayTransaction transaction);
		void productPurchaseAwaitingConfirmation(KPayTransaction transaction);
	}
}
