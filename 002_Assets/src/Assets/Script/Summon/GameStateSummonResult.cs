/*
 * Shows the cards and items from a summon reply in a scrollable list. Initialize creates the
 * DataStoreGachaResult JSON store, which the animation state also writes. OnEnter writes the reply
 * to it again, sets a title with the asset count and links each asset to a UIDataLinkFigure.
 * Focusing a list row updates the name label, and clicking a card pushes its profile. A result
 * that contains a card of five or more stars opens the rating dialog.
 */
using System;
using System.Collections.Generic;
using ZENLANIX.UI;
using ZENLANIX.State;
using FC.DS;
using ZENLANIX.Net;
using ZENLANIX;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = System.Object;

public class GameStateSummonResult : GameState
{

    public const string StateName = "summonResult";

    /// <summary>
    /// Name of the JSON store holding the latest summon reply; the animation state reads
    /// assets[i].extra from it.
    /// </summary>
    public const string DataStore_GachaResult = "DataStoreGachaResult";

    public override string id
    {
        get
        {
            return StateName;
        }
    }

    public override void Initialize()
    {
        CreateDataStoreJson(DataStore_GachaResult);
    }


    UILabel m_StarLabel;
    UILabel m_NameLabel;
    UILabel m_TitleLabel;

    protected override void OnEnter(object data)
    {
        DataStore ds = GetDataStore(DataStore_GachaResult);
        ds.SetValue(string.Empty, data);

        var screen = CreateScreen(StateName);
        m_NameLabel = screen.GetUINode("ID_Name") as UILabel;
        m_TitleLabel = screen.GetUINode("ID_Title") as UILabel;
        m_StarLabel = screen.GetUINode("ID_Rarity") as UILabel;

        //Title
        var itemCount = 0;
        // A reply without an assets array gives a count of 0.
        var tmpArray = GetDataStore(DataStore_GachaResult).GetValue("assets") as JArray;
        if (null != tmpArray)
        {
           itemCount = tmpArray.Count;
        }

        // The count is passed as a format argument, e.g. 10 for a ten-asset result.
        string title = StringUtil.GetString("gacha.resultTitle", itemCount);
        m_TitleLabel.SetData(title);

        //List
        var list_node = screen.GetUINode("Summon_CardList");
        var listLink = UICustomListLink.Link<UIDataLinkFigure>(list_node, DataStore_GachaResult, "assets");
        listLink.actions.On<GameObject>("Event_OnClickCard", ShowCardDetail);

        UIScrollList scroList = list_node as UIScrollList;
        // The list reports the focused row index to OnScrollListFocus.
        scroList.OnFocus = OnScrollListFocus;
               

        SetMenuAndBackground();
        PushScreen(screen, 10);

        ShowAppIRater(tmpArray);
    }

    protected override void OnLeave()
    {
        PopScreen(10);

        DisableState("menu");
    }

    protected override void OnContinued(string prevID)
    {
        SetMenuAndBackground();
    }

    void SetMenuAndBackground()
    {
        GameStateMenu.MenuData menuData = new GameStateMenu.MenuData();
        menuData.AddMenuItem("back", "sidebar.common.back", "PopState", null);

        ActiveState("menu", menuData);
        ActiveState("Background", "Art/Common/background/common_bg");
    }

    /// <summary>
    /// Reads assets[i].extra.id for the focused row, and the name label changes only when that
    /// value parses as an int; e.g. id 1203 looks up card.name.1203.
    /// </summary>
    public void OnScrollListFocus(int i)
    {
        string path = String.Format("assets[{0}].extra.id", i);
        var obj = GetDataStore(DataStore_GachaResult).GetValue(path);
        var id = 0;
        if (null != obj)
        {
            string val = obj.ToString();
            var parsed = int.TryParse(val, out id);
            
            if (parsed)
            {
                string name_str = StringUtil.GetString("card.name." + id);
                if (null != m_NameLabel)
                {
                    m_NameLabel.SetData(name_str);
                }
            }
        }
    }

    public override bool OnNetEvent(string id, JToken data)
    {
        switch (id)
        {

        }
        return false;
    }
    /// <summary>
    /// The clicked row's JSON is carried in its listener parameter; rows without an extra object
    /// are ignored.
    /// </summary>
    private void ShowCardDetail(GameObject obj)
    {
        JToken item = UIEventListener.Get(obj).parameter as JObject;
        if (null == item)
        {
            return;
        }
        item = item.SelectToken("extra");
        if (null == item)
        {
            return;
        }
        DeckItemVO itemVO = JSON.ParseObject<DeckItemVO>(item.ToString());
        if (itemVO != null)
        {
            ZENLANIX.Debug.Log("ShowCardDetail  " + itemVO.gid + itemVO.name);
            var data = new CardProfileData();
            data.item = itemVO;
            PushState("CardProfile", data);
        }
    }

    /// <summary>
    /// Scans the result until the first card asset whose extra.star is 5 or more; e.g. stars 3 then
    /// 5 stop at the second. Non-card assets are skipped, and an empty or null array does nothing.
    /// </summary>
    void ShowAppIRater(JArray array)
    {
        if (null == array || array.Count == 0)
        {
            return;
        }
        bool hasSSR = false;
        for (int i = 0; i < array.Count; i++)
        {
            JObject asset = (array[i]) as JObject;
            int assetType = asset.Value<int>("type");
            if ((int)GachaAssetType.CARD == assetType)
            {
                int star = Util.ParseInt(asset.SelectToken("extra.star"));
                if (star >= 5)
                {
                    hasSSR = true;
                    break;
                }
            }
        }

        if (hasSSR)
        {
            var rateState = GetState("AppIRater") as GameStateRate;
            rateState.OpenAppIRaterDlg();
        }
    }
}
