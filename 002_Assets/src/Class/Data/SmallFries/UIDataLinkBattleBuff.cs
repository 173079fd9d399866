/*
 * Turns one buff's JSON entry into an image name by looking up the skill effect for its effectId
 * and handing that effect's image to the UINode on this object. Link reuses or adds the component,
 * points it at a data store path and syncs it so the first update runs at once.
 */
using UnityEngine;
using FC.DS;
using Newtonsoft.Json.Linq;
using ZENLANIX.UI;

public class UIDataLinkBattleBuff : UIDataLink
{
	public override void OnDataChanged(object data)
	{
		if(data is JObject)
		{
			JObject tmpData = data as JObject;
			// Entries without effectId are ignored, so the node keeps its previous image.
			if(tmpData.Property("effectId") == null)
				return;
			
			string effectId = tmpData["effectId"].ToString();
			
			GDS_SkillEffect skillEffect = GDSUtil.getSkillEffect(effectId);
			// This stays empty when the lookup fails, so the node then receives an empty image
			// name.
			string effectImg = string.Empty;
			if(skillEffect != null)
			{
				effectImg = skillEffect.effectImg;
				ZENLANIX.Debug.LogWarning("+++++++++++find effectImg " + skillEffect.effectImg);
			}
			else
			{
				ZENLANIX.Debug.LogError("can not find effectImg "+ effectId);
			}
			
			UINode _self = GetComponent<UINode>();
			if(_self != null)
			{
				_self.SetData(effectImg);
			}
		}
	}
	
	public static UIDataLinkBattleBuff Link(UINode go, string dsID , string path)
	{
		UIDataLinkBattleBuff app = go.GetComponent<UIDataLinkBattleBuff>();
		if(null == app)
		{
			app = go.gameObject.AddComponent<UIDataLinkBattleBuff>();
		}
		app.dataStoreID = dsID;
		app.dataPath = path;
		app.Sync();
		return app;
	}
}
