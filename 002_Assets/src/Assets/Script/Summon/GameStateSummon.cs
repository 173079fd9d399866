/*
 * Runs the summon screen: a header with friend points, summon-stone count and card capacity, a
 * list of gacha entries, an optional banner, and buttons to close or go to the shop. Each list
 * entry is a DataLinkSummonItem bound to the "gacha" path of the gachaList store. Its
 * Event_SummonButtonClick is routed to DoSummon, which sends a doGacha request. The doGacha reply
 * arrives in OnNetEvent and pushes the summon animation state with the reply data. A change to the
 * player's gems re-syncs the list so each entry recomputes its affordability.
 */
using System;
using ZENLANIX.UI;
using ZENLANIX.State;
using FC.DS;
using ZENLANIX.Net;
using ZENLANIX;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = System.Object;


public class GameStateSummon : GameState
{

	UICustomListLink listLink_ = null;
    public const string StateName = "summon";
    public override string id
    {
        get
        {
            return StateName;
        }
    }

    public override void Initialize()
    {
    }

    protected override void OnEnter(object data)
    {
        var screen = CreateScreen(StateName);

        UIReference Status_Ref = screen.GetUINode("TitleRef") as UIReference;
        UINode Status_Node = Status_Ref.refObject;
        var friendPointNode = Status_Node.GetUINode("ID_Charm");
        var label2 = Status_Node.GetUINode("ID_SummonStone");
        var label3 = Status_Node.GetUINode("ID_Card") as UILabel;
		
		UIGeneralNodeLink.Link(friendPointNode,"playerinfo","friendPoint");
		DataStore itemStore = Facade.Instance.dataStoreManager.GetDataStore("item");
		JArray arrItems = itemStore.GetValue("items") as JArray;
		// Binds the summon-stone label to the itemCount of the item whose itemId is the Summon
		// type, using its index in the items array, e.g. "items[2].itemCount".
		for (int i = 0; i < arrItems.Count; i++)
		{
			if(arrItems[i].Value<int>("itemId") == (int)UserItemType.Summon)
			{
				string path = "items[" + i + "].itemCount";
				UIGeneralNodeLink.Link(label2,"item",path);
			}
		}
		var num2 = Status_Node.GetUINode("Item_Num");
		if( null != num2 )
		{
			num2.gameObject.SetActive(false);
		}		
        // Card capacity has no single store field, so a delegate fills the label with current/max,
        // e.g. "45/100".
        UIGeneralNodeLink.Link(label3,"playerinfo", string.Empty, delegate()
		{
			return PlayerInfoUtil.currCardCount.ToString() + "/" + PlayerInfoUtil.maxCardCount.ToString();
		});

        UINode close = screen.GetUINode("close");
        UIEventListener.Get(close.gameObject).onClick = OnClickClose;



        UIReference BtnList_Ref = screen.GetUINode("BtnRef") as UIReference;
        UINode BtnList_Node = BtnList_Ref.refObject;

        UINode Summon_Btn = BtnList_Node.GetUINode("SummonBtn");
        UIEventListener.Get(Summon_Btn.gameObject).onClick = OnClickSummon;

        UINode Shop_Btn = BtnList_Node.GetUINode("ShopBtn");
        UIEventListener.Get(Shop_Btn.gameObject).onClick = OnClickShop;

        // The summon tab button gets its pressed slice for both the normal and current states, so
        // it is drawn as pressed while this screen is open.
        UIButtonSliced btn = Summon_Btn as UIButtonSliced;
        btn.normalSliceData = btn.pressSliceData;
        btn.slicedData = btn.pressSliceData;

        var list_node = screen.GetUINode("SummonItemGrid");
        listLink_ = UICustomListLink.Link<DataLinkSummonItem>(list_node, "gachaList", "gacha");
        listLink_.actions.On<string>(DataLinkSummonItem.Event_SummonButtonClick, DoSummon);


        UIReference AD_ref = screen.GetUINode("gachaAD") as UIReference;
        if(hasAD()){
            UIDataLinkPortraitAD.Link(AD_ref.refObject, "gachaList", "banner[0].card");
        }else{
            AD_ref.gameObject.SetActive( false );
        }

		// Gems feed the affordability check in DataLinkSummonItem, so a gem change re-runs it
		// through RefreshList.
		UIGeneralCallbackLink.Link(screen, "playerinfo","gems",RefreshList);
        

        // Layer 10 matches PopScreen(10) in OnLeave.
        PushScreen(screen, 10);
    }

	void RefreshList()
	{
		// listLink_ stays null until OnEnter has created it.
		if( null != listLink_ )
		{
			listLink_.Sync();
		}
	}
    
    protected override void OnLeave()
    {
        PopScreen(10);

        DisableState("menu");
    }

    protected override void OnPaused()
    {

    }

    protected override void OnShow()
    {
        SetMenuAndBackground();
    }

    void SetMenuAndBackground()
    {
        GameStateMenu.MenuData menuData = new GameStateMenu.MenuData();

        menuData.AddMenuItem("party", "sidebar.chrome.party", "GotoParty", null, false, false);
        menuData.AddMenuItem("back", "sidebar.common.back", "GotoChrome", null, false, false);

        menuData.bShowBuyGems = true;

        ActiveState("menu", menuData);
        ActiveState("Background", "Art/Common/background/common_bg");
    }

    public override bool OnNetEvent(string id, JToken data)
    {
        switch (id)
        {
            case "doGacha":
                // The reply JSON becomes the animation state's input.
                PushState(GameStateSummonAnimation.StateName, data);
                return true;
        }
        return false;
    }

    public void DoSummon(string summonID)
    {
        // In the offline tutorial no request is sent; tutorial messages are emitted instead.
        if (GameStateFTE.IsOfflineFte)
        {
            GameStateFTE.EmitFTEMsgs(1, 150);
        }
        else
        {
			SoundHelper.PlaySFX("UI/Summon/Button", 1);
            Request req = GetRequest("doGacha");

            req.AddData("gachaId", summonID);
            SendRequest(req);
        }
    }

    //////点击事件

    void OnClickClose(GameObject obj)
    {
        GotoState("chrome");
    }

    void OnClickSummon(GameObject obj)
    {

    }

    void OnClickShop(GameObject obj)
    {
        GotoState("shop");
    }

    /// <summary>
    /// True only when the gachaList store exists and its banner array has at least one element; the
    /// banner link then reads banner[0].card.
    /// </summary>
    bool hasAD()
    {
        DataStore ds = GetDataStore("gachaList");
        if(null == ds){
            return false;
        }
        JToken value = ds.GetValue("banner") as JToken;
        JArray banner = value as JArray;
        if(null == banner || banner.Count <= 0 ){
            return false;
        }
        return true;
    }

}
