/*
 * Shows the result of an enhancement. Link binds the new card figure, the old and new level, HP
 * and attack, and exp to paths inside the stored EnhanceResultData, then syncs. OnDataChanged
 * reads that object at dataPath and colours each new value green when it rose above the old one,
 * otherwise with the "general" colour. The text itself comes from the per-field links.
 */
using ZENLANIX.DS;
using ZENLANIX.UI;
using UnityEngine;

public class EnhanceResultDataLink:UIDataLink
{
	private UINode node_;
	private UINode baseCardInfo;
	private UINode lv;
	private UINode hp;
	private UINode atk;
	private UINode newlv;
	private UINode newhp;
	private UINode newatk ;
	private UINode exp ;
	
	public override void OnDataChanged(DataStore ds)
	{
		if(node_ == null) {
			node_ = gameObject.GetComponent<UINode>();
		}
			
		if(node_ == null) {
			return;
		}
		
		GameStateEnhanceResult.EnhanceResultData data = ds.GetValue(dataPath) as GameStateEnhanceResult.EnhanceResultData;
		
		// Both cards must be present; if either is missing, the colours keep their previous
		// setting.
		if(data != null && data.newCard != null && data.oldCard != null) {
			if(newlv != null) {
				
				// Example: old level 4 and new level 6 give 2 > 0, so green; an equal level gives
				// "general".
				if(data.newCard.level - data.oldCard.level > 0) {
					newlv.SetUISettingColor("green");
				} else {
					newlv.SetUISettingColor("general");
				}
			}
			if(newhp != null) {
				if(data.newCard.HP- data.oldCard.HP > 0) {
					newhp.SetUISettingColor("green");
				} else {
					newhp.SetUISettingColor("general");
				}
			}
				
			if(newatk != null) {
				if(data.newCard.ATK- data.oldCard.ATK > 0) {
					newatk.SetUISettingColor("green");
				} else {
					newatk.SetUISettingColor("general");
				}
			}
			
		}
	}
	
	public static EnhanceResultDataLink Link(UINode go, string dsID, string path) 
	{
		EnhanceResultDataLink view = go.GetComponent<EnhanceResultDataLink>();
		if(view == null) {
			view = go.gameObject.AddComponent<EnhanceResultDataLink>();
		}
		
		view.dataStoreID = dsID;
		view.dataPath = path;
		
		view.baseCardInfo = go.GetUINode ("Card");
		UIDataLinkFigure dl = UIDataLinkFigure.Link(view.baseCardInfo, view.dataStoreID, "newCard");
		
		// The old-value nodes are stored, but only the new-value nodes are recoloured in
		// OnDataChanged.
		view.lv = go.GetUINode ("EnhanceResult_OldLv");
		UIGeneralNodeLink.Link(view.lv, view.dataStoreID, "oldCard.level");
		
		view.hp = go.GetUINode ("EnhanceResult_OldHp");
		UIGeneralNodeLink.Link(view.hp, view.dataStoreID, "oldCard.HP");
		
		view.atk = go.GetUINode ("EnhanceResult_OldAtk");
		UIGeneralNodeLink.Link(view.atk, view.dataStoreID, "oldCard.ATK");
		
		view.newlv = go.GetUINode ("EnhanceResult_NewLv");
		UIGeneralNodeLink.Link(view.newlv, view.dataStoreID, "newCard.level");
		
		view.newhp = go.GetUINode ("EnhanceResult_NewHp");
		UIGeneralNodeLink.Link(view.newhp, view.dataStoreID, "newCard.HP");
		
		view.newatk = go.GetUINode ("EnhanceResult_NewAtk");
		UIGeneralNodeLink.Link(view.newatk, view.dataStoreID, "newCard.ATK");
		
		view.exp = go.GetUINode("EnhanceResult_Exp");
		UIGeneralNodeLink.Link(view.exp, view.dataStoreID, "exp");
			
		view.Sync ();
		
		return view;
	}

}
