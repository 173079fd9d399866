/*
 * Binds one team's JSON to a team panel, showing the HP bar and number, the team number and, for
 * the head panel, the first card's portrait. A whole-store change also rebinds the buff and combo
 * child lists to the ".buffList" and ".combo" subpaths. OnEnable caches the node and its position
 * tween; without a UINode every update does nothing. SetActive plays the tween and tints the panel
 * white or grey.
 */
using UnityEngine;
using FC.DS;
using Newtonsoft.Json.Linq;
using ZENLANIX.UI;

public class UIDataLinkTeam : DataLinkPortraitBase
{
	UINode node_;
	public int teamID_ = 1;
	public bool head_ = false;
	UITweenPosition tweenP_;

	void OnEnable()
	{
		node_ = gameObject.GetComponent<UINode>();
		if(node_ != null)
		{
			// A tween on the node itself is preferred, falling back to the first one found in its
			// children.
			tweenP_ = node_.GetComponent<UITweenPosition>();
			if(tweenP_ == null)
			{
				tweenP_ = node_.GetComponentInChildren<UITweenPosition>();
			}
		}
	}

	public override void OnDataChanged(DataStore ds)
	{
		if(node_ == null)
			return;

		// The panel is refreshed before the child lists are relinked under the same path.
		OnDataChanged(ds.GetValue(dataPath_));

		UINode _buffList = node_.GetUINode("ID_Buff");
		UICustomListLink.Link<UIDataLinkBattleBuff>(_buffList,ds.id,dataPath_ + ".buffList");

		UINode _comboList = node_.GetUINode("ID_Combo");
		UIDataLinkBattleComboList.Link<ComboItemDatalink>(_comboList,ds.id, dataPath_ + ".combo");
	}

	public override void OnDataChanged(object data)
	{
		if(node_ == null)
			return;

		JObject d = data as JObject;
		// A team without cards counts as empty: the panel is hidden and nothing else is updated.
		if(d == null || d["cards"] == null || (d["cards"] as JArray).Count == 0)
		{
			node_.gameObject.SetActive(false);
			return;
		}
		else if(!node_.gameObject.activeSelf)
		{
			node_.gameObject.SetActive(true);			
		}

		UIProgressBar _hp = node_.GetUINode("ID_HpProgress") as UIProgressBar;
		UILabel _hpNum = node_.GetUINode("ID_HpNum") as UILabel;

		float hp = d.Value<float>("HP");
		float maxHP = d.Value<float>("maxHP");

		// The bar takes a fraction, so HP 30 of maxHP 120 gives 0.25.
		_hp.SetData(hp / maxHP);
		_hpNum.SetData(hp);

		UINode _id = node_.GetUINode("ID_TeamID");
		if(_id != null)
		{
			_id.SetData(teamID_);
		}

		// Only the head panel links a portrait, bound to the first card's path.
		if(head_)
		{
			JArray _cards = d["cards"] as JArray;
			if(_cards != null && _cards.Count > 0)
			{
				UIDataLinkPortrait.Link(node_,dataStoreID_,dataPath_ + ".cards[0]",-1);
			}
		}
	}

	public void SetActive(bool active)
	{
		if(node_ == null)
			return;
		
		if(tweenP_ != null)
		{
			tweenP_.Play(active);
		}

		if(active)
		{
			node_.color = Color.white;
		}
		else
		{
			node_.color = Color.grey;
		}
	}

	public static UIDataLinkTeam Link(UINode go , string dsID , string path , int teamID , bool head = false)
	{
		UIDataLinkTeam app = go.GetComponent<UIDataLinkTeam>();
		if(null == app)
		{
			app = go.gameObject.AddComponent<UIDataLinkTeam>();
		}
		app.dataStoreID = dsID;
		app.dataPath = path;
		app.head_ = head;
		app.teamID_ = teamID;
		// Sync runs after all fields are set so the first update sees the new path, team number
		// and head flag.
		app.Sync();
		return app;
	}
}
