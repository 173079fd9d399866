/*
 * Holds the figures for the card being enhanced and drives the detail panel for them. Link finds
 * the panel's child nodes, binds the level, HP, attack and exp labels and the base card figure to
 * fields of the same store, and then syncs. OnDataChanged reads the whole EnhanceCardDetail from
 * the store root. ShowData then handles empty values, the base card's size and tip, and the gold
 * label. A value of -1 in enhanceExp or enhanceGold is treated as empty.
 */
using ZENLANIX.DS;
using ZENLANIX.UI;
using UnityEngine;

public class EnhanceCardDetail
{
	private DeckItemVO mainInfo_ = null;
	public string enhanceLv;
	public string enhanceHp;
	public string enhanceAtk;
	public int enhanceExp;
	public int enhanceGold;
	
	public DeckItemVO mainInfo {
		get { return mainInfo_; }
		set { mainInfo_ = value; }
	}

}

public class EnhanceDetailDataLink:UIDataLink
{
	private UINode node_;
	private UINode baseCardInfo;
	private UILabel lv ;
	private UILabel hp ;
	private UILabel atk;
	private UINode exp;
	private UILabel gold;
	private UINode tip;
	
	private EnhanceCardDetail cardData;
	
	public override void OnDataChanged(DataStore ds)
	{
		if(node_ == null) {
			node_ = gameObject.GetComponent<UINode>();
		}
			
		if(node_ == null) {
			return;
		}
		
		if(ds != null) {
			// The store root, not dataPath, is read, so the store must hold an EnhanceCardDetail
			// itself; any other object gives null and clears the panel.
			cardData = ds.GetValue(string.Empty ) as EnhanceCardDetail ;
			ShowData(cardData);
		}
		else {
			ShowData(null);
		}
	}
	
	private void ShowData(EnhanceCardDetail data)
	{
		// baseCardInfo is set by Link, so nothing changes before Link has run.
		if (baseCardInfo == null) {
			return;
		}
		
		// Non-empty text is left to the per-field links bound in Link; this method only blanks
		// empty values.
		if(data == null || string.IsNullOrEmpty(data.enhanceHp) ) {
			hp.SetData(string.Empty);
		}
		
		if(data == null || string.IsNullOrEmpty(data.enhanceLv)) {
			lv.SetData(string.Empty);
		}
		
		if(data == null || string.IsNullOrEmpty (data.enhanceAtk) ) {
			atk.SetData(string.Empty);
		}
		
		if(data == null || data.enhanceExp== -1) {
			exp.SetData(0);
			exp.gameObject.SetActive(true);
		}
	
		// With no main card the figure is scaled to zero and the tip is shown; with one, the
		// figure is drawn at 1.5 times size.
		if(data == null || data.mainInfo == null) {
			baseCardInfo.scaleSize = Vector2.zero;
			tip.gameObject.SetActive(true);
		} else {
			baseCardInfo.scaleSize = Vector2.one * 1.5f;
			tip.gameObject.SetActive(false);
		}
	
		if(data == null || data.enhanceGold == -1) {
			gold.SetData(string.Empty);
		} else {
			gold.SetData(data.enhanceGold.ToString());
			// Example: a cost of 500 with 300 gold shows red; with 500 or more gold it shows
			// green.
			if(data.enhanceGold > PlayerInfoUtil.gold) {
				gold.SetUISettingColor("red");
			} else {
				gold.SetUISettingColor("green");
			}
		}
	}
	
	public static EnhanceDetailDataLink Link(UINode go, string dsID, string path) 
	{
		EnhanceDetailDataLink view = go.GetComponent<EnhanceDetailDataLink>();
		if(view == null) {
			view = go.gameObject.AddComponent<EnhanceDetailDataLink>();
		}
		
		view.dataStoreID = dsID;
		view.dataPath = path;
		
		view.baseCardInfo = go.GetUINode ("baseCard");
		view.baseCardInfo.scaleSize = Vector2.zero;
		// The figure is bound on the base card node's referenced object at 1.8 scale and shares
		// this view's actions.
		UIDataLinkFigureEx dl = UIDataLinkFigureEx.Link((view.baseCardInfo as UIReference).refObject, view.dataStoreID, "mainInfo", 1.8f);
		dl.actions = view.actions;
		
		view.lv = go.GetUINode ("EnhanceCard_BaseCardDetailLV") as UILabel;
		UIGeneralNodeLink.Link(view.lv, view.dataStoreID, "enhanceLv");
		
		view.hp = go.GetUINode ("EnhanceCard_BaseCardDetailHP") as UILabel;
		UIGeneralNodeLink.Link(view.hp, view.dataStoreID, "enhanceHp");
		
		view.atk = go.GetUINode ("EnhanceCard_BaseCardDetailAtk") as UILabel;
		UIGeneralNodeLink.Link(view.atk, view.dataStoreID, "enhanceAtk");
		
		view.exp = go.GetUINode("EnhanceCard_BaseCardDetailExp");
		UIGeneralNodeLink.Link(view.exp, view.dataStoreID, "enhanceExp");
		
		view.gold = go.GetUINode ("EnhanceCard_BaseCardDetailGold") as UILabel ;
		view.tip = go.GetUINode("tip");
		view.Sync ();
		
		return view;
	}
	
}
