using UnityEngine;
using Newtonsoft.Json.Linq;
using ZENLANIX;
using ZENLANIX.UI;

// Base of the card-portrait links: shows the portrait of a card (an id, a card object or JSON) on a node and
// turns taps and drags of that node into card events on actions (the card object is the listener's parameter).
public abstract class DataLinkPortraitBase : UIDataLink
{
	public const int CardNormal = 0;
	public const int CardAD = 1;

	public int cardImageType = CardNormal;
	protected UINode fl;
	private Vector2 dragDelta_;
	private bool dragX_ = false;

	public static int GetCardImageId(object data)
	{
		if (data is DeckItemVO)
		{
			DeckItemVO vo = data as DeckItemVO;
			return vo.imgID > 0 ? vo.imgID : vo.baseId;
		}
		if (data is AchievementItemVO)
		{
			return (data as AchievementItemVO).ID;
		}
		if (data is JObject)
		{
			JObject jo = data as JObject;
			foreach (string key in new string[] { "imgID", "cardId", "baseId", "id" })
			{
				if (jo[key] != null) return jo.Value<int>(key);
			}
			if (jo.Value<int>("type") == 2) return jo["extra"] is JObject ? GetCardImageId(jo["extra"]) : jo.Value<int>("subType"); // a card asset
			return 0;
		}
		int id = 0;
		if (data != null) int.TryParse(data.ToString(), out id);
		return id;
	}

	public void SetPortrait(object data, UINode node, string type)
	{
		int id = GetCardImageId(data);
		string path = "Card/" + (string.IsNullOrEmpty(type) ? string.Empty : type + "/") + (cardImageType == CardAD ? "AD/" : string.Empty) + id;
		UITexture[] textures = node.GetComponentsInChildren<UITexture>(true); // the screen may not be shown yet
		UITexture texture = textures.Length > 0 ? textures[0] : null;
		if (texture != null)
		{
			texture.SetData(path);
		}
		else
		{
			UISprite[] sprites = node.GetComponentsInChildren<UISprite>(true);
			UISprite sprite = sprites.Length > 0 ? sprites[0] : null;
			if (sprite != null) sprite.sprite = Assets.Load<Sprite>(path);
		}

		UICardEventListener listener = UICardEventListener.Get(node.gameObject);
		listener.parameter = data;
		listener.onClick = OnClickCard;
		listener.onDrag = OnDragCard;
		listener.onDragStartCard = OnDragStartCard;
		listener.onDropCard = OnDropCard;
	}

	void OnClickCard(GameObject go)
	{
		actions.Emit<GameObject>("Event_OnClickCard", go);
	}

	void OnDragCard(GameObject go, Vector2 delta)
	{
		dragDelta_ = delta;
	}

	// A mostly sideways drag picks the card out of a scrolling list (the X events); any other drag moves it.
	void OnDragStartCard(GameObject go)
	{
		dragX_ = Mathf.Abs(dragDelta_.x) > Mathf.Abs(dragDelta_.y);
		actions.Emit<GameObject>(dragX_ ? "Event_OnDragXStartCard" : "Event_OnDragStartCard", go);
	}

	void OnDropCard(GameObject go, GameObject target)
	{
		actions.Emit<GameObject>(dragX_ ? "Event_OnDropXCard" : "Event_OnDropCard", go);
	}
}
