/*
 * Shows the outcome of an evolution. Link binds the new card figure and portraits of the two
 * source cards with their level, exp, HP and attack. It also binds the old and new HP, attack and
 * evolve level, and the final base HP and attack, all to fields of the same store, then syncs.
 * OnDataChanged only recolours the two evolve-level backgrounds; all text comes from the per-field
 * links.
 */
using ZENLANIX.DS;
using ZENLANIX.UI;
using UnityEngine;

public class EvolveResultDataLink:UIDataLink
{
	/// <summary>
	/// These nodes are stored after binding; only the two evolve-level backgrounds are read again
	/// after Link.
	/// </summary>
	private UINode newCardInfo;
	
	
	private UINode fatherCardInfo;
	private UINode fatherLv;
	private UINode fatherExp;
	
	private UINode fatherHp;
	private UINode fatherAtk;
	
	private UINode motherCardInfo;
	private UINode motherLv;
	private UINode motherExp;
	
	private UINode motherHp;
	private UINode motherAtk;
	
	private UINode oldHp;
	private UINode oldAtk;
	private UINode oldEvolveLevel;
	private UINode oldEvolveLevelBg;
	
	private UINode newHp;
	private UINode newAtk;
	private UINode newEvolveLevel;
	private UINode newEvolveLevelBg;

	private UINode finalHp;
	private UINode finalAtk;

	/// <summary>
	/// An existing component on the node is reused, so calling Link again rebinds it instead of
	/// adding a second one.
	/// </summary>
	public static EvolveResultDataLink Link(UINode go, string dsID, string path) 
	{
		EvolveResultDataLink view = go.GetComponent<EvolveResultDataLink>();
		if(view == null) {
			view = go.gameObject.AddComponent<EvolveResultDataLink>();
		}
		
		view.dataStoreID = dsID;
		view.dataPath = path;
		
		//新卡片
		view.newCardInfo = go.GetUINode("EvolveResult_NewCard");
		UIDataLinkFigure dl = UIDataLinkFigure.Link(view.newCardInfo, view.dataStoreID, "newCard" );
		
		//进化前素材		
		view.fatherCardInfo = go.GetUINode ("EvolveResult_OneCardInfo");
		// The source cards use a portrait link rather than a full figure.
		UIDataLinkPortrait.Link(view.fatherCardInfo, view.dataStoreID, "fatherCard");
		
		view.fatherLv = go.GetUINode ("EvolveResult_OneCardLv");
		UIGeneralNodeLink.Link(view.fatherLv, view.dataStoreID, "fatherCardLv");
		
		view.fatherExp = go.GetUINode ("EvolveResult_OneCardExp");
		UIGeneralNodeLink.Link(view.fatherExp, view.dataStoreID, "fatherCardExp");
		
		view.fatherHp = go.GetUINode ("EvolveResult_OneCardHp");
		UIGeneralNodeLink.Link(view.fatherHp, view.dataStoreID, "fatherCardHp");
		
		view.fatherAtk = go.GetUINode ("EvolveResult_OneCardAtk");
		UIGeneralNodeLink.Link(view.fatherAtk, view.dataStoreID, "fatherCardAtk");

		view.motherCardInfo = go.GetUINode ("EvolveResult_SecondCardInfo");
		UIDataLinkPortrait.Link(view.motherCardInfo, view.dataStoreID, "motherCard");
		
		view.motherLv = go.GetUINode ("EvolveResult_SecondCardLv");
		UIGeneralNodeLink.Link(view.motherLv, view.dataStoreID, "motherCardLv");
		
		view.motherExp = go.GetUINode ("EvolveResult_SecondCardExp");
		UIGeneralNodeLink.Link(view.motherExp, view.dataStoreID, "motherCardExp");
		
		view.motherHp = go.GetUINode ("EvolveResult_SecondCardHp");
		UIGeneralNodeLink.Link(view.motherHp, view.dataStoreID, "motherCardHp");
		
		view.motherAtk = go.GetUINode("EvolveResult_SecondCardAtk");
		UIGeneralNodeLink.Link(view.motherAtk, view.dataStoreID, "motherCardAtk");
		
		view.oldHp = go.GetUINode("EvolveResult_OldHp");
		UIGeneralNodeLink.Link(view.oldHp, view.dataStoreID, "oldHp");
		
		view.oldAtk = go.GetUINode("EvolveResult_OldAtk");
		UIGeneralNodeLink.Link(view.oldAtk, view.dataStoreID, "oldAtk");
		
		view.newHp = go.GetUINode("EvolveResult_NewHp");
		UIGeneralNodeLink.Link(view.newHp, view.dataStoreID, "newHp");
		
		view.newAtk = go.GetUINode("EvolveResult_NewAtk");
		UIGeneralNodeLink.Link(view.newAtk, view.dataStoreID, "newAtk");
		
		view.oldEvolveLevel = go.GetUINode("EvolveResult_OldEvolveLevel");
		UIGeneralNodeLink.Link(view.oldEvolveLevel, view.dataStoreID, "oldEvolveLevel");
		
		// The background nodes get no data link; their colour is set in OnDataChanged from the
		// level values.
		view.oldEvolveLevelBg = go.GetUINode("oldEvolveLevelBg");
		
		view.newEvolveLevel = go.GetUINode("EvolveResult_NewEvolveLevel");
		UIGeneralNodeLink.Link(view.newEvolveLevel, view.dataStoreID, "newEvolveLevel");
		
		view.newEvolveLevelBg = go.GetUINode("newEvolveLevelBg");
		
		view.finalHp = go.GetUINode("EvolveResult_FinalHp");
		// The final values come from the new card's base stats, not from the newHp and newAtk
		// fields.
		UIGeneralNodeLink.Link(view.finalHp, view.dataStoreID, "newCard.baseHP");
		
		view.finalAtk = go.GetUINode("EvolveResult_FinalAtk");
		UIGeneralNodeLink.Link(view.finalAtk, view.dataStoreID, "newCard.baseATK");
		
		view.Sync ();
		
		return view;
	}
	
	public override void OnDataChanged(DataStore ds)
	{
		// With no store, the backgrounds keep their previous colour.
		if (ds != null) {
			
			// The colour key is built from the level: a new evolve level of 3 selects the
			// "evolveLevel_3" setting.
			int index = ds.GetValue<int>("newEvolveLevel");
			if (newEvolveLevelBg != null) {
				newEvolveLevelBg.SetUISettingColor("evolveLevel_" + index);
			}
 			
			// The same variable is reused for the old level, which is read from its own path.
			index = ds.GetValue<int>("oldEvolveLevel");
			if (oldEvolveLevelBg != null) {
				oldEvolveLevelBg.SetUISettingColor("evolveLevel_" + index);
			}
		}

	}

}
