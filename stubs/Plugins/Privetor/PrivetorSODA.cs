// Stand-in for the Privetor SODA rewards SDK (a renamed vendor SDK; the native rewards wall): a desktop build has no
// rewards wall, so the calls are logged and no reward, visibility change or certificate expiry ever arrives.
using UnityEngine;

namespace Privetor
{
	public class PrivetorSODA : MonoBehaviour
	{
		protected void SODAConfig(string gameId, string key, string serverUrl)
		{
			Debug.Log("[SODA] config " + gameId + " " + serverUrl);
		}

		protected void SODAInit()
		{
		}

		protected void SODAStartGUI()
		{
		}

		protected void SODALogRevenue(PrivetorTransactionData data)
		{
			Debug.Log("[SODA] revenue " + data.ProductId);
		}

		public void SODALogin(string uid, string playerCertificate, string lang, string country)
		{
		}

		public void SODASetRewardPayload(string payload)
		{
		}

		public void SODAFulfillReward(string transactionId)
		{
		}

		protected virtual void SODAOnReward(string message)
		{
		}

		protected virtual void SODAOnVisibilityChange(string message)
		{
		}

		protected virtual void SODAOnCertificateExpired(string message)
		{
		}
	}
}
