/*
 * Drives the evolve screen for two chosen cards and the card they would produce. Link binds each
 * card's figure, level and exp, the new card's HP and attack, and the cost to paths inside the
 * stored EvolveData. It also sets the starting look: first tips shown, second tips scaled to zero.
 * OnDataChanged reads the EvolveData from the store root. For each slot it shows either the card
 * or its tip, then shows the new-card values and colours the cost.
 */
using ZENLANIX.DS;
using ZENLANIX.UI;
using UnityEngine;

public class EvolveDataLink:UIDataLink
{
	private UINode node_;
	private UINode baseCardInfo;
	private UINode baseLv;
	private UINode baseExp;
	private UINode baseTipPanel;
	private UINode baseTipPanel2;
	
	private UINode selectCardInfo;
	private UINode selectLv;
	private UINode selectExp;
	private UINode selectTipPanel;
	private UINode selectTipPanel2;
	
	private UINode newCardHp;
	private UINode newCardAtk;
	private UINode cost;
	
	/// <summary>
	/// Kept so the figure link on the same card node can share its actions.
	/// </summary>
	public UIGeneralNodeLink baseCardInfoLink;
	public UIGeneralNodeLink selectCardInfoLink;
	
	private GameStateEvolveCard.EvolveData cardData;
	
	void Awake ()
	{
		if(node_ == null) {
			node_ = gameObject.GetComponent<UINode>();
		}
			
		if(node_ == null) {
			return;
		}
	}
	
	public override void OnDataChanged(DataStore ds)
	{
		if(node_ == null) {
			node_ = gameObject.GetComponent<UINode>();
		}
			
		if(node_ == null) {
			return;
		}
		
		if(ds != null) {
		
			// The store root is read, so dataPath does not pick the object here; cardData is null
			// if the root is not EvolveData.
			cardData = ds.GetValue(string.Empty) as GameStateEvolveCard.EvolveData ;
			
			// A slot counts as filled when its card field is set; cardData.baseCard itself must be
			// non-null for this check.
			if(cardData != null && cardData.baseCard.card != null) {			
				ShowBaseCardData(true);
			}else {
				ShowBaseCardData(false);
			}
		
			if(cardData != null && cardData.selectedCard.card != null) {
				ShowSelectCardData(true);
			}else {
				ShowSelectCardData(false);
			}
			
			// The cost is coloured only when a new card exists; otherwise it keeps its colour
			// while the new-card nodes are scaled to zero.
			if(cardData != null && cardData.newCard != null) {
				ShowNewCardData(true);
				SetCostColor(cardData.cost);
			}else {
				ShowNewCardData(false);
			}
				
		}
		else {
			ShowBaseCardData(false);
			ShowSelectCardData(false);
		}
	}
	
	public static EvolveDataLink Link(UINode go, string dsID, string path) 
	{
		EvolveDataLink view = go.GetComponent<EvolveDataLink>();
		if(view == null) {
			view = go.gameObject.AddComponent<EvolveDataLink>();
		}
		
		view.dataStoreID = dsID;
		view.dataPath = path;

		view.baseCardInfo = go.GetUINode("BaseCardInfo");
		view.baseCardInfoLink = UIGeneralNodeLink.Link(view.baseCardInfo, view.dataStoreID, "baseCard.card");
		// The figure is bound on the node's referenced object at 1.4 scale and shares the general
		// link's actions.
		UIDataLinkFigureEx dl = UIDataLinkFigureEx.Link((view.baseCardInfo as UIReference).refObject, view.dataStoreID, "baseCard.card", 1.4f);
		dl.actions = view.baseCardInfoLink.actions;
		
		view.baseLv = go.GetUINode ("BaseLv");
		UIGeneralNodeLink.Link(view.baseLv, view.dataStoreID, "baseCard.lv");
		
		view.baseExp = go.GetUINode ("BaseExp");
		UIGeneralNodeLink.Link(view.      baseExp, view.dataStoreID, "baseCard.exp");
		
		view.baseTipPanel =  go.GetUINode("EvolveCard_BaseCardTip");
		// Starting look: first tip visible, second tip hidden at zero scale until a card is shown.
		view.baseTipPanel.gameObject.SetActive(true);
		
		view.baseTipPanel2 = go.GetUINode("EvolveCard_BaseCardTip2");
		view.baseTipPanel2.scaleSize = Vector2.zero;
		
		view.selectCardInfo = go.GetUINode("SelectCardInfo");
		view.selectCardInfoLink = UIGeneralNodeLink.Link(view.selectCardInfo, view.dataStoreID, "selectedCard.card");
		UIDataLinkFigureEx dl2 = UIDataLinkFigureEx.Link((view.selectCardInfo as UIReference).refObject, view.dataStoreID, "selectedCard.card", 1.4f);
		dl2.actions = view.selectCardInfoLink.actions;
		
		view.selectLv = go.GetUINode ("SelectLv");
		UIGeneralNodeLink.Link(view.selectLv, view.dataStoreID, "selectedCard.lv");
		
		view.selectExp = go.GetUINode ("SelectExp");
		UIGeneralNodeLink.Link(view.selectExp, view.dataStoreID, "selectedCard.exp");
		
		view.selectTipPanel = go.GetUINode("EvolveCard_SelectCardTip");
		view.selectTipPanel.gameObject.SetActive(true);
		
		view.selectTipPanel2 = go.GetUINode ("EvolveCard_SelectCardTip2");	
		view.selectTipPanel2.scaleSize = Vector2.zero;
		
		view.newCardHp = go.GetUINode ("EvolveCard_NewCardHp");
		UIGeneralNodeLink.Link(view.newCardHp, view.dataStoreID, "newCard.HP");
		
		view.newCardAtk = go.GetUINode ("EvolveCard_NewCardAtk"); 
		UIGeneralNodeLink.Link(view.newCardAtk, view.dataStoreID, "newCard.ATK");
		
		view.cost = go.GetUINode ("EvolveCard_Cost");
		UIGeneralNodeLink.Link(view.cost, view.dataStoreID, "cost");
		
		view.Sync ();
		
		return view;
	}
	
	private void ShowBaseCardData(bool show)
	{
		// Before Link has run, the nodes are null, so only the tip is forced on if present.
		if(baseCardInfo == null) {
			if(baseTipPanel != null) {
				baseTipPanel.gameObject.SetActive(true);
			}
			
			return;
		}
			
		// A shown card is drawn at 1.8 times size with its second tip at normal size; otherwise
		// both shrink to zero and the first tip appears instead.
		if(show) {
			baseCardInfo.scaleSize = Vector2.one * 1.8f;
			baseTipPanel2.scaleSize = Vector2.one;
		}
		else {
			baseCardInfo.scaleSize = Vector2.zero;
			baseTipPanel2.scaleSize = Vector2.zero;
		}
			
		baseTipPanel.gameObject.SetActive(!show);
	}
		
	private void ShowSelectCardData(bool show)
	{
		if(selectCardInfo == null) {
			if(selectTipPanel != null) {
				selectTipPanel.gameObject.SetActive(true);
			}
			
			return;
		}
		
		if(show) {
			selectCardInfo.scaleSize = Vector2.one * 1.8f;
			selectTipPanel2.scaleSize = Vector2.one;
		}
		else {
			selectCardInfo.scaleSize = Vector2.zero;
			selectTipPanel2.scaleSize = Vector2.zero;
		}
		
		selectTipPanel.gameObject.SetActive(!show);
	}
	
	private void ShowNewCardData(bool show)
	{
		// newCardHp is checked on behalf of all three nodes, which Link sets together.
		if(newCardHp == null) {
			return;
		}
		
		if(show) {
			newCardHp.scaleSize = Vector2.one;
			newCardAtk.scaleSize = Vector2.one;
			cost.scaleSize = Vector2.one;
		}
		else {
			newCardHp.scaleSize = Vector2.zero;
			newCardAtk.scaleSize = Vector2.zero;
			cost.scaleSize = Vector2.zero;
		}
	}
	
	
	/// <summary>
	/// Example: a cost of 1200 with 1000 gold is red; with 1200 gold it is green, because an equal
	/// amount counts as affordable.
	/// </summary>
	private void SetCostColor(int costValue)
	{
		if(costValue > PlayerInfoUtil.gold) {
			cost.SetUISettingColor("red");
		} else {
			cost.SetUISettingColor("green");	
		}
	}
}
