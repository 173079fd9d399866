/*
 * Binds mail rows, combo skill icons and deck columns to data-store paths, and holds the plain
 * data model behind a deck column. Each static Link reuses or adds the component on a UINode,
 * stores dataStoreID and dataPath, and then calls Sync. The list links, MailItemListDataLink and
 * DeckColumnDataLink, bind each child row in LinkListItem by appending "[index]" to their own
 * path, so each row points at one element of the parent's collection.
 * MailManager.Instance.SelectType chooses which row component is used and which state a click
 * pushes. Deck column items forward drag calls to their parent column, which forwards them to the
 * DeckTableDataLink above it, and item links reuse their column's EventEmitter.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ZENLANIX;
using ZENLANIX.UI;

/// <summary>
/// Binds one mail row. m_MailItem holds the MailItemVO from the latest data change, and the label
/// fields are found by InitMailItemDataLink.
/// </summary>
public class MailItemDataLink:UIDataLink {
	private MailItemVO m_MailItem;

	//Select Node
	private UINode m_CheckedNode;
	private UILabel m_FromeLabel;
	private UILabel m_SubjectLabel;
	private UILabel m_TimeLabel;
	/// <summary>
	/// The row's position in the list. It is used for the leader lookup, the picture path and the
	/// ParamObj sent on click.
	/// </summary>
	private int Index;
	
	
	public static MailItemDataLink Link(UINode go,string dsID,string path,int nindex)
	{
		// MailItemDataLink is itself a UIDataLink, so the component destroyed here can be a
		// previous MailItemDataLink. In that case the lookup below finds nothing and a fresh
		// component is added.
		UIDataLink data_link = go.GetComponent<UIDataLink>();
		if (null != data_link) {
			GameObject.DestroyImmediate(data_link);
		}

		MailItemDataLink link = go.GetComponent<MailItemDataLink>();
		if(link == null )
		{
			link = go.gameObject.AddComponent<MailItemDataLink>();
		}
		link.dataStoreID 	= dsID;
		link.dataPath 		= path;
		// Index is set before InitMailItemDataLink because init reads it for GetLeader and for the
		// picture path.
		link.Index = nindex;
		
		// Init runs before Sync, so the label and checkbox fields are already found when data is
		// synced into them.
		link.InitMailItemDataLink(go);
		link.Sync();
		
		return link;
	}

	public void InitMailItemDataLink(UINode go)
	{
		// Children are found by name. An `as` cast gives null when the node is of another type.
		m_CheckedNode = go.GetUINode("CheckOKSprite");
		m_FromeLabel = go.GetUINode("FromeLabel") as UILabel;
		m_SubjectLabel =  go.GetUINode("SubjectLabel") as UILabel;
		m_TimeLabel = go.GetUINode("TimeLabel") as UILabel;
		
		UIReference uipicturer = go.GetUINode("uipicRef") as UIReference;
		UIReference logoRefer = go.GetUINode("logoRef") as UIReference;

		UINode button = go.GetUINode("ClickCheckBox");
			UIHelper.Visiable(m_SubjectLabel, true);


		UIHelper.SetClick(button, OnClickCheckBox);
		UIHelper.SetClick(go , OnClickMailItem);

		// A leader index above zero shows the picture bound to this row's leader and hides the
		// logo. Zero or below shows the logo instead.
		int ldindex = MailManager.Instance.GetLeader(MailManager.Instance.SelectType, Index);
		string skey = "";
		// Notifications and Blacklist match no case, so skey keeps its initial value for those
		// tabs.
		switch(MailManager.Instance.SelectType)
		{
		case GameStateMail.ECheckType.Messages:
			skey = "ds_mailListRecv";
			break;
		case GameStateMail.ECheckType.Sent:
			skey = "ds_mailListSent";
			break;
		case GameStateMail.ECheckType.Attachment:
			skey = "ds_mailAttachments";
			break;
		}
		if(ldindex > 0){
			UIHelper.Visiable(logoRefer,false);
			UIHelper.Visiable(uipicturer,true);

			// Any earlier picture link is destroyed so that the reference object is bound only to
			// the current Index path.
			UIDataLinkPicture data_link = uipicturer.refObject.GetComponent<UIDataLinkPicture>();
			if (null != data_link) {
				GameObject.DestroyImmediate(data_link);
			}
			// For Index 3 the path is "mails[3].leader". It reads the store chosen by the current
			// tab, not this row's dataStoreID.
			data_link = UIDataLinkPicture.Link(uipicturer.refObject,skey,"mails["+Index+"].leader");
		}else{
			UIHelper.Visiable(logoRefer,true);
			UIHelper.Visiable(uipicturer,false);
		}
	}


	private void OnClickCheckBox(GameObject go)
	{
		if(null == m_CheckedNode || m_MailItem == null )
			return;
		// SetSelect receives the inverted flag. The check mark is then drawn from
		// m_MailItem.select, so it shows whatever value SetSelect leaves on that object.
		MailManager.Instance.SetSelect(MailManager.Instance.SelectType, m_MailItem.mailId, !m_MailItem.select);
		UIHelper.Visiable(m_CheckedNode , m_MailItem.select);

		Facade.Instance.emitter.Emit("Mail_UpdateDelete");
	}

	/// <summary>
	/// Pushes the detail state for the current tab, passing the item and its row index.
	/// Notifications and Blacklist push nothing.
	/// </summary>
	private  void OnClickMailItem(GameObject go)
	{
		switch(MailManager.Instance.SelectType)
		{
		case GameStateMail.ECheckType.Messages:
			Facade.Instance.stateManager.PushState ("MailMessageInfo", new ParamObj(m_MailItem, Index));
			break;
		case GameStateMail.ECheckType.Sent:
			Facade.Instance.stateManager.PushState ("MailSentInfo", new ParamObj(m_MailItem, Index));
			break;
		case GameStateMail.ECheckType.Attachment:
			Facade.Instance.stateManager.PushState ("MailAttachment", new ParamObj(m_MailItem, Index));
			break;
		}
	}
	
	/// <summary>
	/// Fills the labels for one mail. Data that is not a MailItemVO leaves the row untouched and
	/// clears m_MailItem, which disables the checkbox handler.
	/// </summary>
	public override void OnDataChanged(object data)
	{
		m_MailItem = data as MailItemVO;

		if(m_MailItem == null) return;

		bool isReaded = MailManager.Instance.IsReaded(MailManager.Instance.SelectType, m_MailItem.mailId);
		
		// Read mail uses the "gray" colour key and unread mail uses "general". All three labels
		// share this key.
		string colorFmt = isReaded ? "gray" : "general";

		// Attachment rows show a fixed localised sender and subject instead of the item's own
		// fields.
		if (MailManager.Instance.SelectType != GameStateMail.ECheckType.Attachment) {
			UIHelper.SetData (m_FromeLabel, m_MailItem.senderName);
			UIHelper.SetData (m_SubjectLabel, m_MailItem.title);
		}else {
			string senderName = StringUtil.GetString ("mail.string.senderAdmin");
			UIHelper.SetData (m_FromeLabel, senderName);
			
			string subject = StringUtil.GetString ("mail.full.subject");
			UIHelper.SetData (m_SubjectLabel, subject);
		}

		UIHelper.SetLabelColor(m_FromeLabel, colorFmt);
		UIHelper.SetLabelColor(m_SubjectLabel, colorFmt);

		UIHelper.SetData(m_TimeLabel, m_MailItem.sendTime);
		UIHelper.SetLabelColor(m_TimeLabel, colorFmt);

		UIHelper.Visiable(m_CheckedNode , m_MailItem.select);

		// The delete controls of the mail state are refreshed only when that state exists and is
		// shown.
		GameStateMail mailState = Facade.Instance.stateManager.GetState("mail") as GameStateMail;
		if(mailState != null && mailState.isShow)
		{
			mailState.UpdateDelete();
		}
	}

	/// <summary>
	/// Untyped pair passed to the detail states. OnClickMailItem puts the MailItemVO in param1 and
	/// the row index in param2.
	/// </summary>
	public class ParamObj
	{
		public object param1;
		public object param2;

		public ParamObj(object p1, object p2)
		{
			param1 = p1;
			param2 = p2;
		}
	}
}public class MailItemListDataLink : UIDataListLink {

	/// <summary>
	/// The list's own UINode, fetched on first use in OnDataChanged and cached afterwards.
	/// </summary>
	private UINode node_;
	
	public static MailItemListDataLink Link(UINode go, string dsID, string path) {
		MailItemListDataLink link = go.GetComponent<MailItemListDataLink>();
		if(link == null )
		{
			link = go.gameObject.AddComponent<MailItemListDataLink>();
		}
		link.dataStoreID = dsID;
		link.dataPath = path;
		
		link.Sync();
		// Mail_UpdateNoMail is emitted after the initial Sync and again on every later data
		// change.
		Facade.Instance.emitter.Emit ("Mail_UpdateNoMail");
		return link;
	}
	
	/// <summary>
	/// Chooses the row component from the current tab. Blacklist rows get BlockItemDataLink and
	/// mail tabs get MailItemDataLink. For a path "mails" and index 2, the row path is "mails[2]".
	/// </summary>
	public override void LinkListItem(UINode go ,int index)
	{
		switch(MailManager.Instance.SelectType)
		{
		case GameStateMail.ECheckType.Blacklist:
		{
			BlockItemDataLink itemLink = BlockItemDataLink.Link(go , dataStoreID , dataPath + "[" + index + "]" , index);
			break;
		}
		case GameStateMail.ECheckType.Messages:
		case GameStateMail.ECheckType.Notifications:
		case GameStateMail.ECheckType.Sent:
		case GameStateMail.ECheckType.Attachment:
		{
			MailItemDataLink itemLink = MailItemDataLink.Link(go , dataStoreID , dataPath + "[" + index + "]" , index);
			break;
		}
		}
	}
	
	public override void OnDataChanged(object data)
	{
		// set count
		if(node_ == null)
		{
			node_ = gameObject.GetComponent<UINode>();
		}
		if(node_ == null)
		{
			return;
		}
		// The whole data object goes to the list node. Without a UINode the method returns before
		// emitting anything.
		node_.SetData(data);
		Facade.Instance.emitter.Emit ("Mail_UpdateNoMail");
	}
}


/// <summary>
/// Shows a combo skill icon with its rarity and, when clicks are allowed, opens the team bonus or
/// combo info state for that skill.
/// </summary>
public class ComboItemDatalink : UIDataLink
{


	/// <summary>
	/// Kept between data changes. A value that is neither a ComboItemVO nor a JObject leaves the
	/// previous data in place.
	/// </summary>
	private ComboItemVO data;
	private UISpriteAtlas skill;
	private UISpriteAtlas skillRarity;
	/// <summary>
	/// Checked both when the click handler is wired and again inside the handler.
	/// </summary>
	public bool canClick = true;

    public override void OnDataChanged(ZENLANIX.DS.DataStore ds)
    {
        base.OnDataChanged(ds);
        UINode node = GetComponent<UINode>();
        if (node == null) return;
        skill = node.GetUINode("comboIcon") as UISpriteAtlas;
		skillRarity = node.GetUINode("rarity") as UISpriteAtlas;
		UINode clickField = node.GetUINode ("ComboPanel");
		if(ds != null)
        {
			// The value may be a ready ComboItemVO or a JObject whose "skillId" is resolved
			// through DeckProxy into a new VO. Exceptions in either branch are swallowed, and the
			// method carries on with whatever data then holds.
			var argv = ds.GetValue(dataPath) ;
			if(argv is ComboItemVO){
				try{
					data = argv as ComboItemVO;
				}catch{
				}
			}else if(argv is Newtonsoft.Json.Linq.JObject){
				try{
					Newtonsoft.Json.Linq.JObject jData = argv as Newtonsoft.Json.Linq.JObject;
					int comboSkill = jData.Value<int>("skillId");
					SkillVO skillVO = DeckProxy.GetInstance().GetSkill(comboSkill);
					data = new ComboItemVO();
					data.skill = skillVO.skillId;
					data.skillVo = skillVO;
					data.rarity = skillVO.rarity;
				}catch{
				}
			}
		}
		if(data != null && canClick)
        {
			// The VO is stored as the listener parameter, so OnClickComboItem reads it back from
			// the clicked object rather than from the field.
			UIEventListener.Get (clickField.gameObject).onClick = OnClickComboItem;
			UIEventListener.Get (clickField.gameObject).parameter = data;
		}
		SetSkillSprite();
	}

	private void OnClickComboItem(GameObject obj)
	{
		if (!canClick) return;
		ComboItemVO vo = UIEventListener.Get (obj).parameter as ComboItemVO;
		ShowTeamBuff (vo);
	}


	/// <summary>
	/// Hides the icon when there is no data. Otherwise it sets the icon from the skill image and
	/// the rarity sprite from data.rarity.
	/// </summary>
	private void SetSkillSprite()
	{
		if (skill != null) {
			if(data != null)
			{
				skill.gameObject.SetActive(true);
				skill.SetData(data.skillVo.skillImg);
				skillRarity.SetData(data.rarity);
			}else
			{
				skill.gameObject.SetActive(false);
            }
		}
	}

	/// <summary>
	/// 連携スキルアイコンをリンクする
	/// </summary>
	/// <param name="go">リンク対象GameObject</param>
	public static ComboItemDatalink Link(UINode go, string dsID, string path,bool canClick = true)
	{
		ComboItemDatalink link = go.GetComponent<ComboItemDatalink>();
		if(link == null )
		{
			link = go.gameObject.AddComponent<ComboItemDatalink>();
		}
		link.dataStoreID = dsID;
		link.dataPath = path;
		// canClick is assigned before Sync, so the synced data change already sees it.
		link.canClick = canClick;
		link.Sync ();
		return link;
	}

	/// <summary>
	/// A skillType of "Teambuff" goes to TeamBonus, and any other type goes to ComboInfo. If that
	/// state is already on top, it is reset with the new VO instead of being pushed a second time.
	/// </summary>
	private void ShowTeamBuff(ComboItemVO vo)
	{
		if(vo == null) return;
		if(vo.skillVo != null && vo.skillVo.skillType != null && vo.skillVo.skillType.Equals("Teambuff"))
		{
			if(Facade.Instance.stateManager.GetTopStateName().Equals ("TeamBonus")){
				GameStateTeamBonus teamBonus = Facade.Instance.stateManager.GetState(Facade.Instance.stateManager.GetTopGameStateID()) as GameStateTeamBonus;
				teamBonus.ResetData(vo);
							
			}else {
				Facade.Instance.stateManager.PushState("TeamBonus",vo);
			}
		}else{
			if(Facade.Instance.stateManager.GetTopStateName().Equals ("ComboInfo")){
				GameStateComboInfo comboInfo = Facade.Instance.stateManager.GetState(Facade.Instance.stateManager.GetTopGameStateID()) as GameStateComboInfo;
				comboInfo.ResetData(vo);						
			}else {
				// isScreenClick is false when the info is opened from CardProfile and true from
				// anywhere else.
				if(Facade.Instance.stateManager.GetTopStateName().Equals("CardProfile")){
					GameStateComboInfo.isScreenClick = false;
				}else{
					GameStateComboInfo.isScreenClick = true;
				}
				Facade.Instance.stateManager.PushState("ComboInfo",vo);
			}
		}
	}
}public class DeckColumnDataLink : UIDataListLink
{
	public UINode node_;
	private DeckColumnData data;
	/// <summary>
	/// The DeckTableDataLink on the parent transform, taken in Link. Drag and drop calls are
	/// forwarded to it.
	/// </summary>
	private DeckTableDataLink tableLink;
	/// <summary>
	/// Path of this column's DeckColumnData. dataPath is used only to build the item paths.
	/// </summary>
	private string parentPath;
	private UINode highLight;

	public bool isEditParty = false;
	private bool bDragging= false;

	/// <summary>
	/// The column's index. Columns past DeckProxy's max squad index are hidden and cannot be
	/// dragged.
	/// </summary>
	public int currentPosition = -1;

	public bool isDragable = true;

	/// <summary>
	/// Item links that currently hold data, rebuilt by ResetItemList.
	/// </summary>
	private List<DeckColumnItemDataLink> mList = new List<DeckColumnItemDataLink>();
	
	void Awake()
	{
		if(node_ == null)
		{
			node_ = gameObject.GetComponent<UINode>();
		}
	}
	/// <summary>
	/// Passing true deactivates the node and passing false activates it.
	/// </summary>
	public void SetAlpha(bool bTransparent)
	{
		if(node_ == null)
		{
			node_ = gameObject.GetComponent<UINode>();
		}
		node_.gameObject.SetActive(!bTransparent);
	}

	public List<DeckColumnItemDataLink> GetItems()
	{
		return mList;
	}
	
	public void OnDraging(Vector2 delta)
	{
		if(!bDragging)
		{
			bDragging = true;
		}
		
		// The screen delta is divided by pixel density and its y is zeroed, so the column only
		// moves sideways. With density 2, a delta of (30,12) becomes (15,0).
		delta/= UIScreen.PixelDensity;
		delta.Scale(new Vector2(1,0));
		node_.position += delta;

		tableLink.OnColumnDrag(this,delta);
	}
	
	public void OnDrop()
	{
		// Undoes OnDragStart's 1.05 scale and layer 6, then lets the table handle the drop.
		bDragging = false;
		node_.scaleSize = Vector2.one;
		if(tableLink != null)
		{
			tableLink.OnColumnDrop(this);
		}
		node_.layer = 1;
	}
	
	public void OnDragStart()
	{
		node_.scaleSize = new Vector2(1.05f , 1.05f);
		node_.layer  = 6;
	}

	/// <summary>
	/// Reads the DeckColumnData at parentPath and sizes the list to its slot count before
	/// refreshing visibility. With a max squad index of 2, the column at position 3 is hidden and
	/// locked.
	/// </summary>
	public override void OnDataChanged(ZENLANIX.DS.DataStore ds)
    {
		if(node_ == null)
		{
			node_ = gameObject.GetComponent<UINode>();
		}
		if(node_ == null)
		{
			return;
		}
		if(ds != null)
        {
			data = ds.GetValue(parentPath) as DeckColumnData;
			
			if(data != null)
            {
                (node_ as UIListBase).count = data.itemDatas.Count;
            }
        }
		ResetItemList();
		isDragable = currentPosition <= DeckProxy.GetInstance().GetMaxSquadIndex() ;
		
		SetAlpha(currentPosition > DeckProxy.GetInstance().GetMaxSquadIndex() );
	}
	
	public bool IsSpecialColumn()
	{
		if(data != null)
		{
			return data.IsSpecialColumn();
		}
		return false;
	}

	/// <summary>
	/// Keeps child order and skips children without an item link or without data.
	/// </summary>
	public void ResetItemList()
	{
		mList.Clear();
		for(int i=0,imax=transform.childCount; i<imax; i++)
		{
			DeckColumnItemDataLink listItemLink = transform.GetChild(i).GetComponent<DeckColumnItemDataLink>();
			if(listItemLink != null && listItemLink.GetData() != null)
			{
				mList.Add(listItemLink);
			}
		}
		
		
	}
	
	public DeckColumnData GetData()
	{
		return data;
	}

	public void ShowHighLight(bool show)
	{
		if(highLight != null)
		{
			highLight.gameObject.SetActive(show);
		}
	}

	public GameObject GetCollisionAreaObj()
	{
		if(highLight != null)
		{
			return highLight.gameObject;
		}
		return null;
	}

	public static DeckColumnDataLink Link(UINode go, string dsID, string path ,string parentPath  ,int index,bool isEditParty = false)
	{
		DeckColumnDataLink link = go.GetComponent<DeckColumnDataLink>();
		if(link == null )
		{
			link = go.gameObject.AddComponent<DeckColumnDataLink>();
		}
		link.dataStoreID = dsID;
		link.dataPath = path;
		link.parentPath = parentPath;
		link.currentPosition = index;


		// The column must sit directly under the table's transform for tableLink to be found.
		link.tableLink = go.transform.parent.GetComponent<DeckTableDataLink>();
		link.highLight = go.GetUINode("highLight");
		// Each Link creates a new emitter. LinkListItem hands it to every item, so items and
		// column share it.
		link.actions = new EventEmitter();
		link.Sync ();
		return link;
	}
	
	public override void LinkListItem(UINode go ,int index)
	{
		// Item paths are dataPath plus "[index]". The emitter that the item's own Link created is
		// replaced by the column's emitter.
		DeckColumnItemDataLink itemlink = DeckColumnItemDataLink.Link(go , dataStoreID , dataPath + "[" + index + "]");
		itemlink.actions = this.actions;
    }

}public class DeckColumnData
{
	/// <summary>
	/// Slot limit of a normal column. ResetColumnState cuts a special column down to a single slot.
	/// </summary>
	const int Capacity = 4;

	public List<DeckColumnItemData> itemDatas = new List<DeckColumnItemData>();

	/// <summary>
	/// Skips null slots but still adds null cardData, so the result lines up with the non-null
	/// slots.
	/// </summary>
	public List<DeckItemVO> GetDeckItemVoDatas()
	{
		List<DeckItemVO> vos = new List<DeckItemVO>();
		foreach(var v in itemDatas)
		{
			if(v == null)
				continue;
			vos.Add(v.cardData);
		}
		return vos;
	}

	/// <summary>
	/// Returns only slots that hold a card.
	/// </summary>
	public List<DeckColumnItemData> GetDeckColumnItemDatas()
	{
		List<DeckColumnItemData> datas = new List<DeckColumnItemData>();
		foreach(var v in itemDatas)
		{
			if(v == null || v.cardData == null)
				continue;
			datas.Add(v);
		}
		return datas;
	}
	
	/// <summary>
	/// True if any slot holds a special card. An empty list gives false.
	/// </summary>
	public bool IsSpecialColumn()
	{
		foreach(var v in itemDatas)
		{
			if(v.IsSpecialCard())
			{
				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// The first filled slot in list order counts as the leader.
	/// </summary>
	public DeckItemVO GetColumnLeader()
	{
		foreach(var v in itemDatas)
		{
			if(v.cardData != null)
			{
				return v.cardData;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Counts slots, not empty cards. Three filled slots give true, while four slots with one empty
	/// give false.
	/// </summary>
	public bool HaveEmptySpace()
	{
		if(IsSpecialColumn())
		{
			return false;
		}
		
		if(itemDatas.Count < Capacity)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// A special column always counts as full. An empty list is not full, and otherwise every slot
	/// must hold a card.
	/// </summary>
	public bool IsFullColumn()
	{
		if(IsSpecialColumn())
		{
			return true;
		}
		
		if(itemDatas.Count <= 0)
		{
			return false;
		}
		
		foreach(var v in itemDatas)
		{
			if(v.cardData == null)
			{
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Returns the first empty slot. Failing that, it appends and returns a new slot while under
	/// Capacity, so this call can grow the list.
	/// </summary>
	public DeckColumnItemData GetEmptySpace()
	{
		if(IsSpecialColumn())
		{
			return null;
		}

		foreach(var v in itemDatas)
		{
			if(v.cardData == null)
			{
				return v;
			}
		}
		
		if(itemDatas.Count < Capacity)
		{
			DeckColumnItemData data = new DeckColumnItemData();
			itemDatas.Add(data);
			return data;
		}

		return null;
	}
	
	/// <summary>
	/// Only "ATK" and "HP" add anything, and any other prop returns 0. Cards with ATK 100 and 250
	/// plus one empty slot give 350.
	/// </summary>
	public int CaculateSquadProperty(string prop = "ATK")
	{
		int sum = 0;
		
		if(itemDatas == null || itemDatas.Count<=0)
		{
			return 0;
		}
		
		for(int i=0,imax=itemDatas.Count;i<imax;i++)
		{
			DeckItemVO vo = itemDatas[i].cardData;
			if( vo != null)
			{
				if(prop == "ATK")
				{
					sum+= vo.ATK;
				}else if(prop == "HP")
				{
					sum+= vo.HP;
				}
			}
		}
		
		return sum;
	}
	
	public void ResetColumnState()
	{
		//清除状态
		foreach(var v in itemDatas)
		{
			v.ResetDataState();
		}

		//重整空出位置
		if(IsSpecialColumn())
		{
			if(itemDatas.Count > 1)
			{
				itemDatas.RemoveRange(1,itemDatas.Count-1);
			}
		}else
		{
			for(int i=itemDatas.Count;i<Capacity;++i)
			{
				var v = new DeckColumnItemData();
				itemDatas.Add(v);
			}
		}
	}
	
	/// <summary>
	/// Swaps cards between the replace-selected slot and the given data. The current card is copied
	/// first because SetData overwrites the slot. SetData also clears the flags on both slots.
	/// </summary>
	public bool ReplaceData(DeckColumnItemData data )
	{
		DeckColumnItemData replaceData = GetReplaceSlot();
		if(replaceData == null)
		{
			return false;
		}
		DeckItemVO curVo = null;
		if(replaceData.cardData != null)
		{
			curVo = new DeckItemVO().CopyFrom(replaceData.cardData);
		}
		
		replaceData.SetData(data.cardData);
		data.SetData(curVo);
	
		return true;
	}	
	

	public void ResetAddSelectedState()
	{
		foreach(var v in itemDatas)
		{
			if(v != null)
			{
				v.SetAddSelectedState(false);
			}
		}
	}
	
	public DeckColumnItemData GetEmptySlot()
	{
		foreach(var v in itemDatas)
		{
			if(v != null && v.cardData == null)
			{
				return v;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Prefers an add-selected slot even if it holds a card, and only then falls back to the first
	/// empty slot.
	/// </summary>
	public DeckColumnItemData GetAvailableSlot()
	{
		foreach(var v in itemDatas)
		{
			if(v != null && v.isAddSelected)
			{
				return v;
			}
		}
		
		foreach(var v in itemDatas)
		{
			if(v != null && v.cardData == null)
			{
				return v;
			}
		}
		
		return null;
	}
	
	private DeckColumnItemData GetReplaceSlot()
	{
		foreach(var v in itemDatas)
		{
			if(v != null && v.isReplaceSelected)
			{
				return v;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Clears the first slot whose card has the same gid. For a special card it also pads the list
	/// back to Capacity so the column gets normal slots again.
	/// </summary>
	public void ResetColumnItemData(DeckColumnItemData data)
	{
		if(data == null || (data != null &&  data.cardData == null))
		{
			return;
		}

		
		if(data.IsSpecialCard())//如果是最高级的卡，拖动后此列全部清空
		{
			foreach(var itemData in itemDatas)
			{
				if(itemData != null && itemData.cardData != null && itemData.cardData.gid == data.cardData.gid)
				{
					itemData.cardData = null;
					break;
				}
			}
			
			for(int i=itemDatas.Count;i<Capacity;++i)
			{
				var v = new DeckColumnItemData();
				itemDatas.Add(v);
			}
		}else
		{
			foreach(var itemData in itemDatas)
			{
				if(itemData != null && itemData.cardData != null && itemData.cardData.gid == data.cardData.gid)
				{
					itemData.cardData = null;
					return;
				}
			}
		}
	}
	
	/// <summary>
	/// Clears only the first slot whose card has the same gid and leaves the slot count unchanged.
	/// </summary>
	public void ReplaceColumnItemData(DeckColumnItemData data)
	{
		if(data == null || (data != null &&  data.cardData == null))
		{
			return;
		}

		foreach(var itemData in itemDatas)
		{
			if(itemData != null && itemData.cardData != null && itemData.cardData.gid == data.cardData.gid)
			{
				itemData.cardData = null;
				return ;
			}
		}

		return;
	}
	
	public void ResetReplaceSlotState()
	{
		foreach(var v in itemDatas)
		{
			if(v != null)
			{
				v.SetReplaceSelectedState(false);
			}
		}
	}

	/// <summary>
	/// Builds comma-separated gids with -1 for empty slots, for example "12,-1,40,7". A special
	/// column gives its leader gid followed by three -1, and an empty list gives four -1.
	/// </summary>
	public string ToStr()
	{
		string str = string.Empty;
		if(IsSpecialColumn())
		{
			return str+= GetColumnLeader().gid.ToString()+",-1,-1,-1";
		}

		if(itemDatas.Count == 0)
		{
			return str+="-1,-1,-1,-1";
		}
		
		for(int i=0,imax=itemDatas.Count; i<imax; i++)
		{
			str+= itemDatas[i].ToStr();
			if(i<imax-1)
			{
				str+=",";
			}
		}
		
		return str;
	}
}


/// <summary>
/// One slot of a column. A null cardData means the slot is empty.
/// </summary>
public class DeckColumnItemData	
{
	public DeckItemVO cardData;


	public bool isReplaceSelected;
	public bool isAddSelected;

	/// <summary>
	/// Overlap measure written while a trigger stays. It is reset to 0 together with both selection
	/// flags.
	/// </summary>
	public float collisionArea;
	public bool IsSpecialCard()
	{
		if(cardData != null)
		{
			return cardData.IsSpecialCard();
		}
		
		return false;
	}

	public void SetData(DeckItemVO vo)
	{
		cardData = vo;
		isReplaceSelected = false ;
		isAddSelected = false;
		collisionArea = 0;
	}
	
	/// <summary>
	/// Clears only the card, and the selection flags keep their values.
	/// </summary>
	public void Clear()
	{
		cardData = null;
	}

	public void ResetDataState()
	{
		isReplaceSelected = false ;
		isAddSelected = false;
		collisionArea = 0;
	}

	public void SetAddSelectedState(bool Selected)
	{
		isAddSelected = Selected;
	}

	public void SetReplaceSelectedState(bool replace)
	{
		isReplaceSelected = replace ;
	}

	public string ToStr()
	{
		if(cardData == null)
		{
			return "-1";
		}
		return cardData.gid.ToString();
	}
}

public class DeckColumnItemDataLink : UIDataLink
{
	#region define event
	/// <summary>
	/// Event names emitted on the shared actions emitter.
	/// </summary>
	public const string Event_OnClickCard = "Event_OnClickCard";
	public const string Event_OnDragStartCard = "Event_OnDragStartCard";
	public const string Event_OnDropCard = "Event_OnDropCard";
	public const string Event_OnDragingCard = "Event_OnDragingCard";
	#endregion
	
	public UINode node_;
	private DeckColumnDataLink column;
	private UINode card;
	private UISpriteSliced sp_border;
	private UINode highLight;

	private DeckColumnItemData data;
	
	private bool isInCollisionArea = false;
	
	void Awake()
	{
		if(node_ == null)
		{
			node_ = gameObject.GetComponent<UINode>();
		}
	}


	public DeckColumnItemData GetData()
	{
		return data;
	}

	public void Show(bool show)
	{
		if(node_ != null)
		{
			node_.gameObject.SetActive(show);
		}
	}

	/// <summary>
	/// These three drag methods forward to the parent column and do nothing when the item has no
	/// column.
	/// </summary>
	public void OnDragingColumn(Vector2 delta)
	{
		if(column == null)
		{
			return ;
		}
		column.OnDraging(delta);
	}
	
	public void OnDropColumn()
	{
		if(column == null)
		{
			return ;
		}

		column.OnDrop();
	}
	
	public void OnDragStartColumn()
	{
		if(column != null)
		{
			column.OnDragStart();
		}
	}
	
	public void ShowHighLight(bool show)
	{
		highLight.gameObject.SetActive(show);
	}

	/// <summary>
	/// Entering or leaving another collider clears the slot's selection flags. Leaving also hides
	/// the highlight.
	/// </summary>
	void OnTriggerEnter2D(Collider2D collision)
	{
		isInCollisionArea = true;
		if(data == null)
		{
			return ;
		}
		data.ResetDataState();
	}
	
	void OnTriggerExit2D(Collider2D collision)
	{
		isInCollisionArea = false;
		if(data == null)
		{
			return ;
		}
		data.ResetDataState();
		ShowHighLight(false);
	}

	public bool IsInCollision()
	{
		return isInCollisionArea;
	}
	
	/// <summary>
	/// While the overlap lasts, collisionArea is refreshed from the node's overlap with the other
	/// object.
	/// </summary>
	void OnTriggerStay2D(Collider2D collision)
	{
		SetCollisionArea(collision);
	}
	
	void SetCollisionArea(Collider2D collision)
	{
		if(data == null)
		{
			return ;
		}
		
		data.collisionArea = node_.GetCollisionArea(collision.gameObject);
	}
	

	
	/// <summary>
	/// Non-special slots inside a special column are hidden, and empty slots shrink the card to
	/// zero scale. A special card is drawn at 1.8 scale and any other at 0.88. Afterwards the
	/// column's item list is rebuilt and the event handlers are wired again.
	/// </summary>
	public override void OnDataChanged(ZENLANIX.DS.DataStore ds)
    {
        if (ds != null)
        {
            data = ds.GetValue(this.dataPath) as DeckColumnItemData;
            if (data != null)
            {
				Show(true);
				if(column != null && column.IsSpecialColumn() && !data.IsSpecialCard() )
				{
					Show(false);
				}
                if (data.cardData == null)
                {
					card.scaleSize = Vector2.zero ;
                }
                else
                {
					card.scaleSize = Vector2.one;                 
                }
				
				highLight.gameObject.SetActive(false);
				isInCollisionArea = false;

				if(data.IsSpecialCard())
				{
					node_.scaleSize = new Vector2(1.8f,1.8f);
				}else
				{
					node_.scaleSize = Vector2.one*0.88f;
				}
                
				
				if(column != null )
				{
					column.ResetItemList();
				}
            }
			SetEventListener();
		}
		
    }

	/// <summary>
	/// The portrait is bound to path plus ".cardData", and the column is taken from the parent
	/// transform. Without a UINode the method returns before any Sync.
	/// </summary>
	public static DeckColumnItemDataLink Link(UINode go, string dsID, string path)
	{
		DeckColumnItemDataLink link = go.GetComponent<DeckColumnItemDataLink>();
		if (null == link)
		{
			link = go.gameObject.AddComponent<DeckColumnItemDataLink>();
		}
		
		link.dataStoreID = dsID;
		link.dataPath = path;
		
		link.actions = new EventEmitter();

		if(link.node_ == null)
		{
			link.node_ = go.gameObject.GetComponent<UINode>();
		}
		if(link.node_ == null)
		{
			return link;
		}

		// Makes the collider a trigger, so Unity sends the OnTrigger callbacks used above.
		link.node_.collider2D.isTrigger = true;

		link.sp_border = go.GetUINode("border") as UISpriteSliced;
		link.highLight = go.GetUINode("highLight");
		link.card = go.GetUINode("Card");
		link.card.scaleSize = Vector2.zero;
		// The card node's own click is switched off. Clicks go through the listener that
		// SetEventListener puts on the item node.
		link.card.click = false;
		
		UIDataLinkPortrait portlink = UIDataLinkPortrait.Link (link.card , link.dataStoreID , link.dataPath + ".cardData", -1);
		
		link.column = go.gameObject.transform.parent.GetComponent<DeckColumnDataLink>();
		
		link.Sync();
		
		return link;
	}

	/// <summary>
	/// Does nothing without a card or a DataLinkCardBase on it.
	/// </summary>
	public void SetAlpha(float a)
	{
		if (card == null)
			return;

		DataLinkCardBase cardBase = card.gameObject.GetComponent<DataLinkCardBase>();

		if(cardBase != null)
		{
			cardBase.SetAlpha(a);
		}
	}

	#region event

	protected void OnClickCard(GameObject obj)
	{
		actions.Emit<GameObject>(Event_OnClickCard, obj);
	}

	protected void OnDragStartCard(GameObject obj)
	{
		actions.Emit<GameObject>(Event_OnDragStartCard, obj);
	}

	protected void OnDropCard(GameObject obj, GameObject draggedObject)
	{
		// Only the target object is emitted, not draggedObject.
		actions.Emit<GameObject>(Event_OnDropCard, obj);
	}

	protected void OnDragingCard(GameObject obj, Vector2 delta)
	{
		actions.Emit<GameObject, Vector2>(Event_OnDragingCard, obj, delta);
	}
	
	protected void SetEventListener()
	{
		UICardEventListener el = UICardEventListener.Get (node_.gameObject);
		// Earlier handlers are cleared before these four are set. The link itself is stored as the
		// parameter.
		el.ClearAll ();
		el.parameter = this;
		el.onClick = OnClickCard;
		el.onDragStartCard = OnDragStartCard;
		el.onDropCard = OnDropCard;
		el.onDragingCard = OnDragingCard;
	}
	
	#endregion
}
