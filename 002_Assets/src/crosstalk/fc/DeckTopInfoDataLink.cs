/*
 * Shows the deck screen's header: rank, total HP, total attack, cost against the BP limit, card
 * count and gold. `DeckTopInfoData` computes each value from `DeckProxy` and `PlayerInfoUtil`
 * every time a property is read. The static `Link` binds the header's child nodes to top-level
 * keys named after those properties. `OnDataChanged` then colours the cost label and switches
 * between the party and upgrade panels.
 */
using ZENLANIX;
using FC.DS;
using ZENLANIX.UI;
using UnityEngine;

public class DeckTopInfoDataLink : UIDataLink {
	public enum TopInfoType{
		PARTY,
		UPGRADE
	};
	private UINode totalATK;
	private UINode totalHP;
	private UISpriteAtlas sp_rank;
	private UILabel teamCost;
	private UINode deckNum;
	private UINode playerGold;

	private UINode upgradePanel;
	private UINode partyPanel;
	
	public TopInfoType topInfoType;
	
	private DeckTopInfoData data;

	public DeckTopInfoDataLink() {}


	public class DeckTopInfoData {
		/// <summary>
		/// Each getter queries the proxy or player info on every read, so nothing is cached between
		/// refreshes.
		/// </summary>
		public int totalHp {
			get {
				return DeckProxy.GetInstance().GetSumByProperty("HP", DeckProxy.PartyType.MAX);
			}
		}
		
		public int totalAtk {
			get {
				return DeckProxy.GetInstance().GetSumByProperty("ATK", DeckProxy.PartyType.MAX);
			}
		}
		
		public string deckRank {
			get {
				return DeckProxy.GetInstance().GetDeckRankByStar(DeckProxy.PartyType.MAX);
			}
		}
		
		public string cost {
			get {
				// For example, a team cost of 25 with a max BP of 30 gives "25/30".
				return teamCost + "/" + maxBp;
			}
		}

		public int teamCost {
			get {
				// The cost uses the current party type, while HP, attack and rank use
				// `PartyType.MAX`.
				return DeckProxy.GetInstance().CaculateTotalCost(DeckProxy.GetInstance().GetCurPartyType());
			}
		}

		public int maxBp {
			get {
				return PlayerInfoUtil.maxBP;
			}
		}
		
		public string cardTip {
			get {
				return DeckProxy.GetInstance().GetAllCardsNum() + " / " + GDSUtil.gds_GetLevelMaxCard();
			}
		}

		public int  playerGold {
			get {
				return PlayerInfoUtil.gold;
			}
		}
	}
	
	public override void OnDataChanged(DataStore ds)
	{
		if (ds != null) {
			data = ds.GetValue(dataPath) as DeckTopInfoData;
			if (data != null) {
				// Cost is red only when it strictly exceeds max BP: 31/30 turns red, while 30/30
				// stays in the general colour.
				if (data.teamCost > data.maxBp) {
					teamCost.SetUISettingColor("red");
				} else {
					teamCost.SetUISettingColor("general");
				}

				// Exactly one of the two panels is active for each of the two enum values.
				if (topInfoType == TopInfoType.PARTY) {
					partyPanel.gameObject.SetActive(true);
					upgradePanel.gameObject.SetActive(false);
				} else if (topInfoType == TopInfoType.UPGRADE) {
					partyPanel.gameObject.SetActive(false);
					upgradePanel.gameObject.SetActive(true);
				}
			}
		}
	}
	
	public static DeckTopInfoDataLink Link(UINode go, string dsID, string path, TopInfoType topInfoType)
	{
		DeckTopInfoDataLink dataLink = go.GetComponent<DeckTopInfoDataLink> ();
		if (dataLink == null) {
			dataLink = go.gameObject.AddComponent<DeckTopInfoDataLink>();
		}
		dataLink.dataStoreID = dsID;
		dataLink.dataPath = path;
		dataLink.topInfoType = topInfoType;

		dataLink.sp_rank = go.GetUINode("Rank") as UISpriteAtlas;
		if (dataLink.sp_rank != null) {
			// These keys are absolute property names of `DeckTopInfoData` and are not prefixed
			// with the `path` argument.
			UIGeneralNodeLink.Link(dataLink.sp_rank, dataLink.dataStoreID, "deckRank");
		}

		dataLink.totalHP = go.GetUINode("TotalHp");
		UIGeneralNodeLink.Link(dataLink.totalHP, dataLink.dataStoreID, "totalHp");

		dataLink.totalATK = go.GetUINode("TotalAtk");
		UIGeneralNodeLink.Link(dataLink.totalATK, dataLink.dataStoreID, "totalAtk");
		dataLink.teamCost = go.GetUINode("TotalCost") as UILabel;
		UIGeneralNodeLink.Link(dataLink.teamCost, dataLink.dataStoreID, "cost");

		dataLink.deckNum = go.GetUINode("DeckNum");
		UIGeneralNodeLink.Link(dataLink.deckNum, dataLink.dataStoreID, "cardTip");
		dataLink.playerGold = go.GetUINode("PlayerGold");
		UIGeneralNodeLink.Link(dataLink.playerGold, dataLink.dataStoreID, "playerGold");

		dataLink.partyPanel = go.GetUINode("Party");
		dataLink.upgradePanel = go.GetUINode ("Upgrade");
		// `Sync` runs last, after every node and `topInfoType` are set, since `OnDataChanged` uses
		// them.
		dataLink.Sync();
		return dataLink;
	}

}
