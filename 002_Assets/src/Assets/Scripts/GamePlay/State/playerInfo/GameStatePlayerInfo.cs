/*
 * Shows a player profile screen from a PlayerInfo passed on enter, in one of two modes. For the
 * local player, labels are linked to the live "playerinfo" data store, the world name comes from
 * the "login" store, and the deck rank and leader card come from DeckProxy. For another player,
 * every value is copied once from the PlayerInfo snapshot. A private card data store is created on
 * enter, filled with the leader card for the card figure, and deleted on leave. Tapping the AP or
 * BP bar offers a refill item when below maximum, and an edited name is sent as a "changeName"
 * request after an item confirmation.
 */
using System;
using FC.DS;
using ZENLANIX.Net;
using UnityEngine;
using ZENLANIX.UI;
using Newtonsoft.Json.Linq;
using ValnoVia.Util;
using System.Collections.Generic;

class GameStatePlayerInfo : ZENLANIX.State.GameState
{
	public const string StateName = "playerInfo";

    private UIInput nameInput;
    private UILabel playerName;
    private PlayerInfo playerInfoData;

    private UIProgressBar apBar;
    private UIProgressBar bpBar;
    private UIProgressBar expBar;

    private UILabel apValue;
    private UILabel bpValue;
    private UILabel expValue;

    /// <summary>
    /// Working copies of the AP and BP values. The bar updates refresh them, and bar taps overwrite
    /// them with real-time values.
    /// </summary>
    float curApNum;
    float curBpNum;
    float maxApNum;
    float maxBpNum;

    /// <summary>
    /// Key of the card store that holds the leader card shown by the figure on this screen.
    /// </summary>
    public string DataStore_PlayerInfoCard = "DataStorePlayerInfoCard";
    public override string id { get { return StateName; } }

    public override void Initialize()
    {
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    protected override void OnEnter( object data )
    {
        playerInfoData = data as PlayerInfo;
        // Without a PlayerInfo, the state registers no store and creates no screen.
        if (playerInfoData == null) 
        {
            return;
        }
        // The store must exist before SetContent, which writes the leader card into it.
        RegisterDataStore();
        UIScreen screen = CreateScreen(StateName);
        SetContent(screen);
        PushScreen( screen ,10);
    }

    protected override void OnShow()
    {
        setMenuAndBackground();
    }

    protected override void OnLeave()
    {
        UnregisterDataStore();
        PopScreen(10);
        DisableState("menu");
    }

    void setMenuAndBackground()
    {
        GameStateMenu.MenuData menuData = new GameStateMenu.MenuData();
        // Other players, and callers that ask for the special back button, get a single back item
        // that pops this state. useSpecialBack defaults to true in PlayerInfo.
        if (playerInfoData.isOtherPlayer || playerInfoData.useSpecialBack)
        {
            menuData.AddMenuItem("back", "sidebar.common.back", null, OnClickBack);
        }
        else
        {
            // The points item gets, as its last argument, whether the player's level is 10 or
            // below.
            menuData.AddMenuItem("points", "sidebar.playerInfo.stats", "GotoPoints", null, PlayerInfoUtil.level <= 10);
            menuData.AddMenuItem("party", "sidebar.chrome.party", "GotoParty");
            menuData.AddMenuItem("help", "sidebar.chrome.help", "GotoHelp");
            menuData.AddMenuItem("back", "sidebar.common.back", "GotoChrome");
        }
        
        ActiveState("menu", menuData);
        ActiveState("Background", "Art/Common/background/common_bg");
        DisableState("ChatDialoge");
    }

    void OnEditName(GameObject obj)
    {
        // Renaming is offered only for the local player.
        if (playerInfoData.isOtherPlayer)
        {
            return;
        }
        nameInput.gameObject.SetActive(true);
        // Focuses the revealed input so typing goes straight into it.
        UICamera.selectedObject = nameInput.gameObject;
    }

    void OnSubmitName(GameObject obj)
    {
        nameInput.gameObject.SetActive(false);
        // Renaming goes through the item-use prompt, which reports its result to
        // ChangeNameCallBack.
        UseItemConfirmingData itemConfirmdata = new UseItemConfirmingData(5, string.Empty, 1, false, ChangeNameCallBack, UseItemConfirmingData.UserItemType.NormalType);
        PushState("UserItemPrompt", itemConfirmdata);
    }

    public void ChangeNameCallBack(bool ok)
    {
        if (ok)
        {
            // Sends the new name only when the prompt was confirmed and a request is available.
            // The name sent is the filtered one, not the raw input.
            Request request = GetRequest("changeName");
            if (request != null)
            {
                string newName = KUtil.filterInvalidUTF83Char(nameInput.value);
                request.AddData("name", newName);
                ZENLANIX.Debug.Log("change name : " + newName);
                SendRequest(request);
                return;
            }
        }

        // If the prompt was refused or no request was available, the label and input go back to
        // the name held in PlayerInfoUtil.
        ResetName();
    }

    void ResetName()
    {
        // Either field may be null when SetContent returned early.
        if (playerName == null || nameInput == null)
        {
            return;
        }
        playerName.text = PlayerInfoUtil.name;
        nameInput.value = playerName.text;
    }

    /// <summary>
    /// Parses the text between the first ':' and any next ':' as an integer, so "gems:30" gives 30.
    /// The string needs at least one ':', and text that does not parse sets result to 0.
    /// </summary>
    private void parseItemPrice(string origiStr, ref int result)
    {
        string[] strArray = origiStr.Split(':');
        int.TryParse(strArray[1], out result);
    }

    /// <summary>
    /// Gives experience progress within the current level. For example, exp 150, lastExp 100 and
    /// nextExp 300 give "50/200".
    /// </summary>
    private void getExpString(out string result)
    {
        var ds = ZENLANIX.Facade.Instance.dataStoreManager.GetDataStore("playerinfo");
        var data = ds.GetValue(string.Empty) as JObject;
        int exp = data.Value<int>("exp");
        int lastExp = data.Value<int>("lastExp");
        int nextExp = data.Value<int>("nextExp");
        int lvlExp = exp - lastExp;
        int nextLvleExp = nextExp - lastExp;
        result = lvlExp.ToString() + "/" + nextLvleExp.ToString();
    }

    private void getWorldString(out string result)
    {
        var ds = ZENLANIX.Facade.Instance.dataStoreManager.GetDataStore("login");
        var data = ds.GetValue(string.Empty) as JObject;
        // The realm shown for the local player is the "world" value in the login store.
        result = data.Value<string>("world");
    }

    private void UpDateApBpExpBar(JObject data)
    {
        // apValue stays null until SetContent has bound the labels, so an earlier call does
        // nothing.
        if (apValue == null)
        {
            return;
        }
        string curAP = data.Value<string>("curAP");
        string maxAP = data.Value<string>("maxAP");
        string curBP = data.Value<string>("curBP");
        string maxBP = data.Value<string>("maxBP");
        string apStr = curAP + "/" + maxAP;
        string bpStr = curBP + "/" + maxBP;
        apValue.SetData(apStr);
        bpValue.SetData(bpStr);
        // Values arrive as strings for the labels and are parsed to floats for the fill ratio.
        // curAP "30" and maxAP "60" show "30/60" and fill half the bar.
        curApNum = float.Parse(curAP);
        maxApNum = float.Parse(maxAP);
        apBar.SetProgress(curApNum / maxApNum);
        curBpNum = float.Parse(curBP);
        maxBpNum = float.Parse(maxBP);
        bpBar.SetProgress(curBpNum / maxBpNum);
        var exp = data.Value<float>("exp");
        var lastExp = data.Value<float>("lastExp");
        var nextExp = data.Value<float>("nextExp");
        // Uses the same within-level progress as getExpString, but in floats. exp 150, lastExp 100
        // and nextExp 300 show "50/200" and fill 0.25 of the bar.
        var lvlExp = exp - lastExp;
        var nextLvleExp = nextExp - lastExp;
        string expStr = lvlExp.ToString() + "/" + nextLvleExp.ToString();
        expValue.SetData(expStr);
        expBar.SetProgress(lvlExp / nextLvleExp);
    }

    private void updateOtherPlayerApBpExpBar()
    {
        if (playerInfoData == null || apValue == null)
        {
            return;
        }
        // Same layout as UpDateApBpExpBar, but fed from the other player's snapshot, with its
        // integers converted through strings to floats.
        string curAP = playerInfoData.info.curAP.ToString();
        string maxAP = playerInfoData.info.maxAP.ToString();
        string curBP = playerInfoData.info.curBP.ToString();
        string maxBP = playerInfoData.info.maxBP.ToString();
        string apStr = curAP + "/" + maxAP;
        string bpStr = curBP + "/" + maxBP;
        apValue.SetData(apStr);
        bpValue.SetData(bpStr);
        curApNum = float.Parse(curAP);
        maxApNum = float.Parse(maxAP);
        apBar.SetProgress(curApNum / maxApNum);
        curBpNum = float.Parse(curBP);
        maxBpNum = float.Parse(maxBP);
        bpBar.SetProgress(curBpNum / maxBpNum);
        float exp = playerInfoData.info.exp;
        float lastExp = playerInfoData.info.lastExp;
        float nextExp = playerInfoData.info.nextExp;
        var lvlExp = exp - lastExp;
        var nextLvleExp = nextExp - lastExp;
        string expStr = lvlExp.ToString() + "/" + nextLvleExp.ToString();
        expValue.SetData(expStr);
        expBar.SetProgress(lvlExp / nextLvleExp);
    }

    void OnClickApBar(GameObject obj)
    {
        // Uses real-time AP rather than the values last drawn on the bar, so the choice matches
        // the player's current AP.
        curApNum = (float)PlayerInfoUtil.curRealTimeAP;
        maxApNum = (float)PlayerInfoUtil.maxAP;
        // Below maximum, an item prompt offers a refill. At or above maximum, only an OK dialog
        // with the stamina message appears.
        if (curApNum < maxApNum)
        {
            UseItemConfirmingData itemConfirmdata = new UseItemConfirmingData(2, string.Empty, 1, true, null, UseItemConfirmingData.UserItemType.NormalType);
            PushState("UserItemPrompt", itemConfirmdata);
            return;
        }
        string str = StringUtil.GetString("chrome.stamina.confirmation");
        ConfirmDialogeData confirmData = new ConfirmDialogeData(str, string.Empty, ConfirmDialogeData.ButtonFlag.OK);
        PushState("confirmDialoge", confirmData);
    }

    void OnClickBpBar(GameObject obj)
    {
        // Same flow as OnClickApBar, but for BP, with its own item prompt and the mana message.
        curBpNum = (float)PlayerInfoUtil.curRealTimeBP;
        maxBpNum = (float)PlayerInfoUtil.maxBP;
        if (curBpNum < maxBpNum)
        {
            UseItemConfirmingData itemConfirmdata = new UseItemConfirmingData(1, string.Empty, 1, true, null, UseItemConfirmingData.UserItemType.NormalType);
            PushState("UserItemPrompt", itemConfirmdata);
            return;
        }
        string str = StringUtil.GetString("chrome.mana.confirmation");
        ConfirmDialogeData confirmData = new ConfirmDialogeData(str, string.Empty, ConfirmDialogeData.ButtonFlag.OK);
        PushState("confirmDialoge", confirmData);
    }

    /// <summary>
    /// Input validator. Returning '\0' makes the input drop the typed character, so any character
    /// the UTF-8 filter removes is never entered.
    /// </summary>
    private char validateUseName(string text, int charIndex, char addedChar)
    {
        string filterChar = KUtil.filterInvalidUTF83Char(addedChar.ToString());
        if (filterChar == string.Empty)
        {
            return '\0';
        }
        return addedChar;
    }

    private void SetContent(UIScreen root)
    {
        if (playerInfoData == null)
        {
            return;
        }
        UINode level = root.GetUINode("PlayerInfo_Level");
        UINode name = root.GetUINode("PalyerInfo_Name");
        playerName = name as UILabel;
        UINode nameInputNode = root.GetUINode("ForInput");
        nameInput = nameInputNode.GetComponent<UIInput>();
        // Without a UIInput on the "ForInput" node, the rest of the screen stays unbound,
        // including the AP, BP and experience bars.
        if (nameInput == null)
        {
            return;
        }
        nameInput.onValidate = validateUseName;
        // The name input stays hidden until the edit button is pressed.
        nameInputNode.gameObject.SetActive(false);
        UINode realm = root.GetUINode("PlayerInfo_Realm");
        UINode bossWins = root.GetUINode("PlayerInfo_BossWins");
        UINode streak = root.GetUINode("PlayerInfo_LS");
        UINode uniqueCardsCol = root.GetUINode("PlayerInfo_UCC");

        UINode rank = root.GetUINode("RankValue");
        UINode guildName = root.GetUINode("GuildName");

        UINode apTex = root.GetUINode("apBar_apTex");
        UINode bpTex = root.GetUINode("bpBar_BpTex");

        UINode apValueNode = root.GetUINode("ApValue");
        apValue = apValueNode as UILabel;
        UINode bpValueNode = root.GetUINode("BpValue");
        bpValue = bpValueNode as UILabel;
        UINode playerExpNode = root.GetUINode("PlayerExp");
        expValue = playerExpNode as UILabel;
        apBar = root.GetUINode("ApBar") as UIProgressBar;
        bpBar = root.GetUINode("BpBar") as UIProgressBar;
        expBar = root.GetUINode("levelExpBar") as UIProgressBar;

        // Caption labels are filled from localized strings in both modes.
        UILabel nameLabel = root.GetUINode("ID_NAME") as UILabel;
        string nameStr = StringUtil.GetString("common.name");
        nameLabel.SetData(nameStr);

        UILabel realmLabel = root.GetUINode("ID_WORLD") as UILabel;
        string realmStr = StringUtil.GetString("common.world");
        realmLabel.SetData(realmStr);

        UILabel bossWinLabel = root.GetUINode("ID_BOSSWINS") as UILabel;
        string bossWinStr = StringUtil.GetString("common.bossWins");
        bossWinLabel.SetData(bossWinStr);

        UILabel lsLabel = root.GetUINode("ID_LSKS") as UILabel;
        string lskStr = StringUtil.GetString("common.longeststreak");
        lsLabel.SetData(lskStr);

        UILabel uccLabel = root.GetUINode("ID_UCC") as UILabel;
        string uccStr = StringUtil.GetString("common.uniquecardscollected");
        uccLabel.SetData(uccStr);

        UILabel rankLabel = root.GetUINode("ID_PR") as UILabel;
        string rankStr = StringUtil.GetString("common.deckRank");
        rankLabel.SetData(rankStr);

        UILabel profileLabel = root.GetUINode("Profile") as UILabel;
        string profileStr = StringUtil.GetString("profile.title");
        profileLabel.SetData(profileStr);

        UINode changeName = root.GetUINode("NameEditBtn");
        UIEventListener listener = UIEventListener.Get(changeName.gameObject);
        listener.onClick = OnEditName;

        listener = UIEventListener.Get(nameInput.gameObject);
        listener.onSubmit = OnSubmitName;

        // The bar and its texture both open the same AP handler, and likewise for BP.
        listener = UIEventListener.Get(apBar.gameObject);
        listener.onClick = OnClickApBar;

        listener = UIEventListener.Get(apTex.gameObject);
        listener.onClick = OnClickApBar;

        listener = UIEventListener.Get(bpBar.gameObject);
        listener.onClick = OnClickBpBar;

        listener = UIEventListener.Get(bpTex.gameObject);
        listener.onClick = OnClickBpBar;

        UINode goChorme = root.GetUINode("GoChrome");
        listener = UIEventListener.Get(goChorme.gameObject);
        listener.onClick = OnGoToChrome;

        // Other players' values are copied once from the snapshot and do not follow later changes.
        // Their deck rank is lower-cased to pick the rank sprite.
        if (playerInfoData.isOtherPlayer)
        {
            var info = playerInfoData.info;
            var levelStr = info.level;
            (level as UILabel).SetData(levelStr);
            playerName.SetData(info.name);
            (realm as UILabel).SetData(info.worldId);
            (bossWins as UILabel).SetData(info.pvewin);
            (streak as UILabel).SetData(info.longestStreak);
            (uniqueCardsCol as UILabel).SetData(info.uniqueCards);
            (rank as UISpriteAtlas).spriteName = info.deckRank.ToLower();
            (guildName as UILabel).SetData(info.clan);

            updateOtherPlayerApBpExpBar();

            // The snapshot's leader card fills the card store, and the figure under the "Card"
            // reference is linked to that store.
            InitDataStore(playerInfoData.info.leaderCard);
            UIReference refCard = root.GetUINode("Card") as UIReference;
            UINode refNode = refCard.refObject;
            UIDataLinkFigure.Link(refNode, DataStore_PlayerInfoCard, string.Empty);
        }
        else
        {
            // The local player's labels are linked to the "playerinfo" store. The realm is the
            // exception: it is set once from the login store.
            UIGeneralNodeLink.Link(level, "playerinfo", "level");
            UIGeneralNodeLink.Link(playerName, "playerinfo", "name");
            var realmDS = (realm as UILabel);
            string realmStrDS = string.Empty;
            getWorldString(out realmStrDS);
            realmDS.SetData(realmStrDS);
            UIGeneralNodeLink.Link(bossWins, "playerinfo", "pvewin");
            UIGeneralNodeLink.Link(streak, "playerinfo", "longestStreak");
            UIGeneralNodeLink.Link(uniqueCardsCol, "playerinfo", "uniqueCards");
            UIGeneralNodeLink.Link(guildName, "playerinfo", "clan");

            var ApBpLink = root.GetUINode("ApBpBar");
            // Besides linking the AP/BP bar node to the store, the bars and experience are filled
            // once right away from the store's current value.
            ChromeApBpDataLink.Link(ApBpLink, "playerinfo", string.Empty, false);
            var ds = ZENLANIX.Facade.Instance.dataStoreManager.GetDataStore("playerinfo") as DataStoreJson;
            var data = ds.GetValue(string.Empty) as JObject;

            UpDateApBpExpBar(data);

            // The local deck rank comes from DeckProxy's MAX party, not from the playerinfo store.
            string deckRank = DeckProxy.GetInstance().GetDeckRankByStar(DeckProxy.PartyType.MAX);
            (rank as UISpriteAtlas).spriteName = deckRank;

            List<DeckItemVO> leaders = DeckProxy.GetInstance().GetAllLeader();
            // The card figure is linked only when at least one leader exists, and it shows the
            // first one.
            if (leaders.Count > 0)
            {
                InitDataStore(leaders[0]);
                UIReference refCard = root.GetUINode("Card") as UIReference;
                UINode refNode = refCard.refObject;
                UIDataLinkFigure.Link(refNode, DataStore_PlayerInfoCard, string.Empty);
            }
        }
    }

    void OnGoToChrome(GameObject obj)
    {
        // Leaves for the chrome state and plays the tap sound.
        GotoState("chrome");
        SoundHelper.PlaySFX("UI/Button/Tap");
    }

    void OnClickBack(GameStateMenu.MenuDataItem item)
    {
        // Pops only under the same condition in which setMenuAndBackground adds this back item.
        if (playerInfoData.isOtherPlayer || playerInfoData.useSpecialBack)
        {
            PopState();
        }
    }

    void RegisterDataStore()
    {
        CreateDataStoreClass<DeckItemVO>(DataStore_PlayerInfoCard);
    }

    void UnregisterDataStore()
    {
        DeleteDataStore(DataStore_PlayerInfoCard);
    }
    
    void InitDataStore(DeckItemVO item)
    {
        // Stores the card at the root path, which is where the figure link reads it with an empty
        // path.
        var ds = GetDataStore(DataStore_PlayerInfoCard);
        ds.SetValue(string.Empty, item);
    }
}
