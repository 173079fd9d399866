/*
 * Runs the card enhancement screen. The player drops one card into the base slot, drops up to
 * maxCount other cards onto it as material, and sends the choice to the server. Three collections
 * are kept in step: allData from DeckProxy, the sacrificeCards pool and the selectedCards list.
 * Changes to the two lists go through UpdateData, so the matching data store and the bound UI
 * refresh. After each change to the base card or the selection, UpdateEnhanceDetailInfo rebuilds
 * the preview panel. Enhance sends the request, and the cardEnhance reply in OnNetEvent moves on
 * to the enhancement animation state.
 */
using UnityEngine;
using System.Collections.Generic;
using ZENLANIX;
using ZENLANIX.UI;
using ZENLANIX.State;
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;


public class GameStateEnhanceCard : GameStateUpgradeBaseState
{
	public const string DataStore_SelectedCards = "DataStoreSelectedCards";
	public const string DataStore_EnhanceDetail = "DataStoreEnhanceDetail";
	public const string StateName = "enhanceCard";

	/// <summary>
	/// Limit on material cards. SelectCard refuses a ninth card with the deck-full dialog, and
	/// OnEnter sizes the background slot grid to the same number.
	/// </summary>
	protected const int maxCount = 8;

	/// <summary>
	/// Outcome of a drop onto the card pool. OnDropSacrificeCards plays the error sound for every
	/// value except success and ignored.
	/// </summary>
	private enum eSelectCardResult
	{
		success = 0,
		ignored,
		maxLevel,
		deckFull,
	}

	public override string id { get { return StateName; } }
	/// <summary>
	/// Material cards chosen for the current base card, published under DataStore_SelectedCards.
	/// </summary>
	private DataList<DeckItemVO> selectedCards = new DataList<DeckItemVO>();
	
	/// <summary>
	/// One instance reused for every preview; UpdateEnhanceDetailInfo overwrites its fields and
	/// republishes it.
	/// </summary>
	private EnhanceCardDetail enhanceCardDetail = new EnhanceCardDetail();

	/// <summary>
	/// The card being enhanced. Null means no base card is chosen yet, which decides how a drop on
	/// the pool is handled and keeps the enhance button off.
	/// </summary>
	private DeckItemVO baseCard;
	private UISpriteSliced enhanceButton;

	public override void Initialize()
	{

	}

	/// <summary>
	/// Creates the stores that the screen's links bind to. OnEnter calls it before any linking, and
	/// UnRegisterDataStore deletes the same three keys.
	/// </summary>
	private void RegisterDataStore()
	{
		base.RegisterDataStore();

		base.CreateDataStoreClass<DataList<DeckItemVO>>(DataStore_SelectedCards);
		base.CreateDataStoreClass<DataList<DeckItemVO>>(DataStore_SacrificeCards);
		base.CreateDataStoreClass<EnhanceCardDetail>(DataStore_EnhanceDetail);
	}

	private void UnRegisterDataStore()
	{
		base.UnRegisterDataStore();

		base.DeleteDataStore(DataStore_SelectedCards);
		base.DeleteDataStore(DataStore_SacrificeCards);
		base.DeleteDataStore(DataStore_EnhanceDetail);
	}

	/// <summary>
	/// Resets to the empty state: nothing selected, no base card, a blank preview and a pool
	/// showing every card. AbandonedBaseCard also calls it to discard a whole selection.
	/// </summary>
	private void InitDataStore()
	{
		base.InitDataStore();

		allData = DeckProxy.GetInstance().GetAllCards();

		UpdateData(selectedCards, ListOption.CLEAR);
		UpdateData(sacrificeCards, ListOption.CLEAR);
		baseCard = null;
		UpdateEnhanceDetailInfo(baseCard);

		// Before a base card is chosen, the pool holds every card, including ones that are in
		// decks; GetSacrificeCards narrows it once a base card is picked.
		sacrificeCards.list = GetAllCards();
		// An empty prop falls back to prop_default.
		if (string.IsNullOrEmpty(prop))
		{
			SetSacrificeCards(prop_default, true);
		}
		else
		{
			SetSacrificeCards(prop, desc);
		}
	}

	/// <summary>
	/// Stores are registered and filled before the screen is built, because each Link call below
	/// binds to a store by name.
	/// </summary>
	protected override void OnEnter(object data)
	{
		base.OnEnter(data);

		RegisterDataStore();
		InitDataStore();

		UIScreen screen = CreateScreen(StateName);
		UINode cardList = screen.GetUINode("CardList");
		UICustomListLink cardPortraitList = UICustomListLink.Link<UIDataLinkPortrait>(cardList, DataStore_SacrificeCards, "list");
		cardPortraitList.actions.On<GameObject>("Event_OnClickCard", ShowCardDetail);
		cardPortraitList.actions.On<GameObject>("Event_OnDragXStartCard", OnDragStartSacrificeCards);
		cardPortraitList.actions.On<GameObject>("Event_OnDropXCard", OnDropSacrificeCards);

		UIScrollBar scrollBar = screen.GetUINode("uiCardListScrollBar") as UIScrollBar;
		scrollBar.SetDocumentTarget(cardList);

		UINode baseCardList = screen.GetUINode("EnhanceCard_SelectedCardList");
		UICustomListLink cardList1 = UICustomListLink.Link<UIDataLinkPortrait>(baseCardList, DataStore_SelectedCards, "list");
		cardList1.actions.On<GameObject>("Event_OnClickCard", ShowCardDetail);
		cardList1.actions.On<GameObject>("Event_OnDragStartCard", OnDragStartSelectedCards);
		cardList1.actions.On<GameObject>("Event_OnDropCard", OnDropSelectedCards);

		UIGrid cardBgGrid = screen.GetUINode("cardBgGrid") as UIGrid;
		if (cardBgGrid != null)
		{
			cardBgGrid.count = maxCount;
		}

		EnhanceDetailDataLink enhanceCard = EnhanceDetailDataLink.Link(screen, DataStore_EnhanceDetail, "");
		enhanceCard.actions.On<GameObject>("Event_OnClickCard", ShowCardDetail);
		enhanceCard.actions.On<GameObject>("Event_OnDragStartCard", OnDragStartBaseCards);
		enhanceCard.actions.On<GameObject>("Event_OnDropCard", OnDropBaseCards);

		// The button stays disabled until a base card and at least one material card are selected;
		// SelectCard and AbandonedCard switch it.
		enhanceButton = screen.GetUINode("EnhanceCard_Enhance") as UISpriteSliced;
		UIEventListener.Get(enhanceButton.gameObject).onClick = Enhance;

		InitScreen(screen);
		SetButtonEnable(enhanceButton, false);
		PushScreen(screen, UILayer.BOTTOM);
	}

	protected override void OnShow()
	{
		GameStateMenu.MenuData data = new GameStateMenu.MenuData();
		data.AddMenuItem("sort", "sidebar.upgrade.sort", "", Sort, false, false );
		data.AddMenuItem("evolve", "sidebar.upgrade.evolve", "", PushEvolve, false, false);
		data.AddMenuItem("sell", "sidebar.upgrade.sell", "", PushSell, false, false); 
		data.AddMenuItem("back", "sidebar.common.back", "", Back, false, false);
		data.bShowBuyGems = true;
		GameState.ActiveState("menu", data);
		GameState.ActiveState("Background", "Art/Common/background/common_bg");

		base.OnShow();
	}

	/// <summary>
	/// Fills the preview panel. vo is used only for mainInfo and the null check, and every figure
	/// comes from baseCard, so callers may pass the previous preview. With materials chosen, level,
	/// HP and ATK show the current value in white and the gain in green: for example, base level 10
	/// and preview level 13 show 10 and + 3. mainInfo is then replaced by the preview card.
	/// </summary>
	private void UpdateEnhanceDetailInfo(DeckItemVO vo)
	{
		enhanceCardDetail.mainInfo = vo;
		if(enhanceCardDetail.mainInfo != null && selectedCards != null && selectedCards.list.Count > 0)
		{
			DeckItemVO cardPreview = GDSUtil.gds_CalcEnhancedPreview(baseCard, selectedCards.list);
			enhanceCardDetail.enhanceLv = "[FFFFFF]" + baseCard.level + "[-][00FF00]          + " + (cardPreview.level - baseCard.level);
			enhanceCardDetail.enhanceHp = "[FFFFFF]" + baseCard.HP + "[-][00FF00]+" + (cardPreview.HP - baseCard.HP);
			enhanceCardDetail.enhanceAtk = "[FFFFFF]" + baseCard.ATK + "[-][00FF00]+" + (cardPreview.ATK - baseCard.ATK);
			
			// Experience is shown as a percentage of the level requirement using integer division,
			// so exp 45 of EXP 60 gives 75. A requirement of zero gives 0 instead of dividing by
			// zero.
			if (cardPreview.EXP == 0)
			{
				enhanceCardDetail.enhanceExp = 0;
			}
			else
			{
				enhanceCardDetail.enhanceExp = cardPreview.exp * 100 / cardPreview.EXP;
			}
			
			enhanceCardDetail.enhanceGold = GDSUtil.gds_CalcEnhanceCost(baseCard, selectedCards.list);
			enhanceCardDetail.mainInfo = cardPreview;
		}
		else if(baseCard != null && selectedCards != null && selectedCards.list.Count == 0)
		{
			enhanceCardDetail.enhanceLv = baseCard.level.ToString();
			enhanceCardDetail.enhanceHp = baseCard.HP.ToString();
			enhanceCardDetail.enhanceAtk = baseCard.ATK.ToString();
			
			if (baseCard.EXP == 0)
			{
				enhanceCardDetail.enhanceExp = 0;
			}
			else
			{
				enhanceCardDetail.enhanceExp = baseCard.exp * 100 / baseCard.EXP;
			}
			enhanceCardDetail.enhanceGold = -1;
		}
		else
		{
			enhanceCardDetail.enhanceLv = string.Empty;
			enhanceCardDetail.enhanceHp = string.Empty;
			enhanceCardDetail.enhanceAtk = string.Empty;
			enhanceCardDetail.enhanceExp = -1;
			enhanceCardDetail.enhanceGold = -1;	
		}
		GameState.GetDataStore(DataStore_EnhanceDetail).SetValue(string.Empty, enhanceCardDetail);
	}

	/// <summary>
	/// Adds, deletes or clears entries, matching cards by gid rather than by reference. ADD skips a
	/// card whose gid is already present, and DELETE removes the list's own entry. Afterwards it
	/// republishes whichever of the two known lists changed. A null list does nothing.
	/// </summary>
	private void UpdateData( DataList<DeckItemVO> list, ListOption option, DeckItemVO vo = null)
	{
		DeckItemVO temp = null;
		if (list == null)
		{
			return ;
		}
		if (vo != null)
		{
			temp = GetDeckItemVO (list, vo.gid);
		}

		switch (option) {
		case ListOption.ADD:
			if (temp == null) {
				list.Add (vo);
			}
			break;
		case ListOption.DELETE:
			if (temp != null) {
				// Deletes temp, the stored entry, because vo may be a different object with the
				// same gid.
				list.Delete (temp);
			}
			break;
		case ListOption.CLEAR:
			list.Clear ();
			break;
		default:
			break;
		}

		if (list == selectedCards) 
		{
			GameState.GetDataStore(DataStore_SelectedCards).SetValue(string.Empty, selectedCards);
		}
		else if (list == sacrificeCards) 
		{
			if (string.IsNullOrEmpty (prop)) 
			{
				SetSacrificeCards(prop_default, false);
			} 
			else 
			{
				SetSacrificeCards(prop, desc);
			}
		}
	}

	/// <summary>
	/// Does nothing without a base card and at least one material. In the offline first-time
	/// tutorial it only emits a tutorial event; otherwise the result arrives later as the
	/// cardEnhance net event.
	/// </summary>
	private void Enhance(GameObject obj)
	{
		if (baseCard == null || selectedCards.list == null || selectedCards.list.Count <= 0)
		{
			return ;
		}

		SoundHelper.PlaySFX("UI/Enhance/Button", 1);

		List<int> selectedGidArr = new List<int>();
		foreach (DeckItemVO vo in selectedCards.list) {
			selectedGidArr.Add (vo.gid);
		}

		if (GameStateFTE.IsOfflineFte)
		{
			GameStateFTE.EmitFTEMsgs(FTE.eFTEEvent.Event_Button_Tap, 250);
		}
		else
		{
			Request request = GameState.GetRequest(StateName);
			request.AddData("enhanced", baseCard.gid);
			// Material gids are sent as one comma-joined string.
			request.AddData("enhancer", IntArrayToStr (selectedGidArr));
			GameState.SendRequest(request, null);
		}
	}

	/// <summary>
	/// Joins values with commas and no spaces: [12, 7, 30] gives "12,7,30", and an empty list gives
	/// an empty string.
	/// </summary>
	public string IntArrayToStr(List<int> arr)
	{
		string result = string.Empty;
		for (int i = 0, count = arr.Count; i < count; i++)
		{
			result += arr [i].ToString ();
			if (i != count - 1)
			{
				result += ",";
			}
		}
		return result;
	}

	protected override void OnLeave ()
	{
		UnRegisterDataStore();
		ClearScreens();
		
		base.OnLeave();
	}
	
	public override void OnUpdate ()
	{
	}

	/// <summary>
	/// Handles the enhance reply. Both newCard and oldCard must parse before the state moves to the
	/// animation, which also receives how many materials were used. cardEnhance is reported as
	/// handled even when a card is absent; other ids return false.
	/// </summary>
	public override bool OnNetEvent (string id, JToken data)
	{
		switch (id)
		{
		case "cardEnhance":
			JObject jo = data as JObject;
			DeckItemVO newCard = null;
			DeckItemVO oldCard = null;
			if(jo.Property("newCard") != null)
			{
				JToken token;
				if (!jo.TryGetValue ("newCard", out token))
				{
					return true;
				}
				newCard = JSON.ParseObject<DeckItemVO>(token.ToString());
			}
			
			if(jo.Property("oldCard") != null)
			{	
				JToken token;
				if (!jo.TryGetValue ("oldCard", out token))
				{
					return true;
				}
				oldCard = JSON.ParseObject<DeckItemVO>(token.ToString());
			}
			
			if(newCard != null && oldCard != null)
			{
				//调用卡片style升级动画
				GameStateEnhanceResult.EnhanceResultData eData = new GameStateEnhanceResult.EnhanceResultData(newCard, oldCard);
				eData.selectedCardsCount = selectedCards.list.Count;
				GotoState( "enhanceAnimation", eData, false );
			}
			return true;
		default:
			return false;
		}
	}


	/// <summary>
	/// Dropping the base card out of its slot discards the whole setup by running InitDataStore
	/// again. A drop that still lands in a collision area is ignored.
	/// </summary>
	private  void AbandonedBaseCard(GameObject obj)
	{
		if (InCollision())
		{
			return ;
		}
		DeckItemVO vo = UIEventListener.Get(obj).parameter as DeckItemVO;

		InitDataStore();
		
		SetButtonEnable(enhanceButton, false);
	}
	
	/// <summary>
	/// Returns a dropped material card to the pool, unless the drop lands in a collision area. It
	/// then refreshes the preview and enables the button only while a base card and at least one
	/// material remain.
	/// </summary>
	private void AbandonedCard(GameObject obj)
	{
		if (InCollision())
		{
			return ;
		}
	
		DeckItemVO enhanceCard = UIEventListener.Get(obj).parameter as DeckItemVO;
		
		UpdateData(sacrificeCards, ListOption.ADD, enhanceCard );
		UpdateData(selectedCards, ListOption.DELETE, enhanceCard );
		UpdateEnhanceDetailInfo(baseCard);
		
		if(baseCard != null && selectedCards.list != null && selectedCards.list.Count > 0)
		{
			SetButtonEnable(enhanceButton, true);
		}
		else
		{
			SetButtonEnable(enhanceButton, false);
		}
	}

	/// <summary>
	/// Handles a drop from the pool. With no base card, the card becomes the base unless it is
	/// already at max level. Otherwise it becomes a material unless eight are already chosen or
	/// GDSUtil.gds_CanEnhanced rejects the current selection. Each refusal shows a dialog and
	/// returns its reason, which the caller maps to a sound.
	/// </summary>
	private eSelectCardResult SelectCard(GameObject obj)
	{
		//如果是上一个丢下的卡拿起来，不算作选卡操作
		if (!InCollision())
		{
			return eSelectCardResult.ignored;
		}

		//在非base card下 有两种情况 1.base card没有选择，那么久选择这张为base card 2.已经选择了base值后继续拖拽选择强化卡
		DeckItemVO enhanceCard = UIEventListener.Get(obj).parameter as DeckItemVO;
		
		if (baseCard == null)
		{
			if(enhanceCard.level == enhanceCard.maxLevel)
			{
				string title = StringUtil.GetString("enhance.level.max");
				ConfirmDialogeData data = new ConfirmDialogeData(title, "",  		
					ConfirmDialogeData.ButtonFlag.OK, null, false);
				GameState.PushState("confirmDialoge", data);
				return eSelectCardResult.maxLevel;
			}
			
			// Choosing a new base card clears any earlier materials.
			UpdateData(selectedCards, ListOption.CLEAR);
			baseCard = enhanceCard;
			UpdateEnhanceDetailInfo(baseCard);
			
			// The pool is rebuilt without the base card and without cards that are in any deck.
			sacrificeCards.list = GetSacrificeCards();
			
			if (string.IsNullOrEmpty(prop))
			{
				SetSacrificeCards(prop_default, false);
			}
			else
			{
				SetSacrificeCards(prop, desc);
			}
		}
		else
		{
			if (selectedCards != null && selectedCards.list != null)
			{
				string title;
				if (selectedCards.list.Count >= maxCount)
				{
					title = StringUtil.GetString("deck.editTip.full");
					ConfirmDialogeData data = new ConfirmDialogeData(title, "",  		
						ConfirmDialogeData.ButtonFlag.OK, null, false);
					GameState.PushState("confirmDialoge", data);
					return eSelectCardResult.deckFull;
				}
				else
				{
					// This check sees the selection before the new card is added.
					if (!GDSUtil.gds_CanEnhanced(baseCard, selectedCards.list))
					{
						title = StringUtil.GetString("enhance.level.max");
						ConfirmDialogeData data = new ConfirmDialogeData(title, "",  		
							ConfirmDialogeData.ButtonFlag.OK, null, false);
						GameState.PushState("confirmDialoge", data);
						return eSelectCardResult.maxLevel;
					}
				}	
			}
			
			UpdateData(selectedCards, ListOption.ADD, enhanceCard);
			UpdateData(sacrificeCards, ListOption.DELETE, enhanceCard);
			UpdateEnhanceDetailInfo(enhanceCardDetail.mainInfo);
			
			//已经选择base卡，且被选择的卡发生改变 激活button
			if(baseCard != null && selectedCards.list != null && selectedCards.list.Count > 0)
			{
				SetButtonEnable(enhanceButton, true);
			}
		}
		return eSelectCardResult.success;
	}

#region DragEvents
	private void OnDragStartSacrificeCards(GameObject obj)
	{
		SoundHelper.PlaySFX("UI/Piece/PickUp", 1);
		SetCursor(obj);
	}

	/// <summary>
	/// Success plays the place sound and notifies the tutorial. Ignored drops stay silent, and
	/// other refusals play the error sound. The cursor is cleared in every case.
	/// </summary>
	private void OnDropSacrificeCards(GameObject obj)
	{
		eSelectCardResult result = SelectCard (obj);
		if (result == eSelectCardResult.success)
		{
			SoundHelper.PlaySFX("UI/Piece/Place", 1);
			SendEvent("FTE_Event_Msg", "DropToEnhance");
		}
		else if (result != eSelectCardResult.ignored)
		{
			SoundHelper.PlaySFX("UI/Error", 1);
		}
		ClearCursor(obj);
	}

	private void OnDragStartSelectedCards(GameObject obj)
	{
		SoundHelper.PlaySFX("UI/Piece/PickUp", 1);
		SetCursor(obj);
	}
	
	private void OnDropSelectedCards(GameObject obj)
	{
		SoundHelper.PlaySFX("UI/Piece/Place", 1);
		AbandonedCard(obj);
		ClearCursor(obj);
		SendEvent("FTE_Event_Msg", "FinishDrag");
	}

	private void OnDragStartBaseCards(GameObject obj)
	{
		SoundHelper.PlaySFX("UI/Piece/PickUp", 1);
		SetCursor(obj);
	}
	
	private void OnDropBaseCards(GameObject obj)
	{
		SoundHelper.PlaySFX("UI/Piece/Place", 1);
		AbandonedBaseCard(obj);
		ClearCursor(obj);
		SendEvent("FTE_Event_Msg", "DragToList");
	}
#endregion
	
	/// <summary>
	/// Pool contents once a base card exists: the cards in allData that DeckProxy reports in no
	/// deck, minus the base card by gid. For example, with cards 1, 2 and 3, where card 2 is in a
	/// deck and card 3 is the base, only card 1 remains.
	/// </summary>
	private List<DeckItemVO> GetSacrificeCards()
	{
		List<DeckItemVO> list = new List<DeckItemVO>();
		foreach (DeckItemVO vo in allData)
		{
			if (!DeckProxy.GetInstance().InAllDeck(vo.gid))
			{
				if (baseCard != null && vo.gid == baseCard.gid)
				{
					continue ;
				}
				else
				{
					list.Add(vo);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Copies the entries of allData into a new list for the pool.
	/// </summary>
	private List<DeckItemVO> GetAllCards()
	{
		List<DeckItemVO> list = new List<DeckItemVO>();
		foreach (DeckItemVO vo in allData)
		{
			list.Add(vo);
		}
		return list;
	}
}
