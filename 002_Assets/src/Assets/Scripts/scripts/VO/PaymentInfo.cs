/*
 * Holds the parsed "payouts" reply. PaymentState reads its package list to ask the store for
 * products, fills in store prices and finds the package to buy by itunes_productid.
 */
using System.Collections.Generic;

public class PayoutVO
{
	/// <summary>
	/// Returns the first package whose itunes_productid matches, or null when none does.
	/// </summary>
	public PayoutVO.Payout PayoutByProductId(string productId)
	{
		PayoutVO.Payout result;
		if ((result = this.result.packages.Find((PayoutVO.Payout p) => p.itunes_productid == productId)) == null)
		{
			result = null;
		}
		return result;
	}

	public string[] ProductIds()
	{
		// Product ids in package order; an empty package list gives an empty array.
		List<string> list = this.result.packages.ConvertAll<string>((PayoutVO.Payout payout) => payout.itunes_productid);
		return list.ToArray();
	}

	public PayoutVO.PayoutResult result;

	public class Payout
	{
		public int payoutid;

		public int currency;

		public string price;

		public string description;

		public string itunes_productid;

		public DeckItemVO card;

		public int guildGiftPoint;

		public RewardBaseVO[] items;

		public string special;

		public bool showOffer;

		public string offerTitle;

		public string bonus_description;
	}

	public class PayoutResult
	{
		public int startTime;

		public int endTime;

		public List<PayoutVO.Payout> packages;

		public string externalTrkid;
	}
}
