/*
 * Confirms using a stock item, first buying the missing units with gems when the player holds too
 * few. The caller pushes this state with a UseItemConfirmingData, and OnEnter fills the dialog
 * from it and from the item's ItemData. The two buttons either close the dialog with a false
 * result or buy and use the item. Usable items are sent to the server, and the dialog stays open
 * until an itemUse or inventory-use network event pops it; each exit pops the state and then
 * reports the outcome once through DoCallBack.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZENLANIX;
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX.State;
using ZENLANIX.Net;

public class UseItemConfirmingData
{
	/// <summary>
	/// Receives true when the item was used or bought, and false when the dialog was closed or gems
	/// ran short.
	/// </summary>
	public delegate void ConfirmCallBack( bool yes );

	public enum UserItemType
	{
		NormalType = 0,
		PlayerInfoType = 1
	};

	public int itemID = -1;
	public String description = String.Empty;
    public String buttonText = String.Empty;
    public int costNum = 0;
    public bool bItemCanUse = false;
	public ConfirmCallBack callBack = null;
    public int battleId = -1;         
    public bool bForceConfirm = false;                  ///< 强制confirming
    public UserItemType itemType = UserItemType.NormalType;

    public UseItemConfirmingData(int itemID, string desc, int costNum, bool bItemCanUse, ConfirmCallBack callBack = null, UserItemType itemType = UserItemType.NormalType)
	{
        this.itemID = itemID;
        this.description = desc;
        this.costNum = costNum;
        this.bItemCanUse = bItemCanUse;
        this.callBack = callBack;
        this.itemType = itemType;
	}

    /// <summary>
    /// This form leaves costNum at 0 and bItemCanUse false, so with any non-negative item count the
    /// dialog shows the plain use button.
    /// </summary>
    public UseItemConfirmingData( int itemID, ConfirmCallBack callBack = null, UserItemType itemType = UserItemType.NormalType )
    {
        this.itemID = itemID;
        this.callBack = callBack;
        this.itemType = itemType;
    }
}


class GameStateUserItemPrompt : GameState
{
	public const string StateName = "UserItemPrompt";

	private const int ConfirmLayer = 22;

	UseItemConfirmingData confirmingData = null;
	ItemData itemData = null;

	public override string id {
		get {
			return StateName;
		}
	}

    public override bool HidePrevious
    {
        get
        {
            return false;
        }
    }

	public override void Initialize()
	{
		
	}

	public override void Dispose()
	{
		base.Dispose();
	}
	
	public override bool OnNetEvent(string id, JToken data)
	{
		switch(id)
		{
		case "itemUse":
            PopState();
            DoCallBack(true);
			return true;
		// This event is handled only while this prompt is the top state; otherwise the method
		// returns false.
		case GameStateUseInventory.StateName:
			if(Facade.Instance.stateManager.GetTopStateName() == GameStateUserItemPrompt.StateName)
			{
				PopState();
                DoCallBack(true);
                return true;
			}
            break;
		}
		return false;
	}

	protected override void OnEnter(object data)
    {
		UIScreen screen = this.CreateScreen( StateName );
		// data must be a UseItemConfirmingData; any other argument leaves confirmingData null, and
		// the next line throws.
		confirmingData = data as UseItemConfirmingData;
		itemData = ItemUtil.GetItemData( confirmingData.itemID );

		SetConfirmingData( screen );
       
        UINode closeBtn = screen.GetUINode("Close");
        UIEventListener listener = UIEventListener.Get(closeBtn.gameObject);
		listener.onClick = OnClose;

        UINode btnBuyOrUseItem = screen.GetUINode("BuyOrUseBtn");
		listener = UIEventListener.Get(btnBuyOrUseItem.gameObject);
		listener.onClick = OnBuyOrUseItem;

        this.PushScreen( screen, ConfirmLayer);
    }

    protected override void OnLeave() 
    {
        this.ClearScreenGroup(ConfirmLayer);
    }

	private void SetConfirmingData( UIScreen screen )
	{
        // An unknown item ID leaves itemData null, so the labels stay unset.
        if (itemData == null || confirmingData == null) return;

        if ( screen )
		{
			// Update item name
			UILabel label = screen.GetUINode("ItemName") as UILabel;
            String itemName = StringUtil.GetString("item.name." + confirmingData.itemID.ToString());
            label.SetData(itemName);

			UILabel descLabel = screen.GetUINode("ItemDesc") as UILabel;
            String desc = StringUtil.GetString("item.desc." + confirmingData.itemID.ToString());
			descLabel.SetData(desc);

			// Updata item number
			UILabel number = screen.GetUINode("useNum") as UILabel;
			number.SetData("x" + confirmingData.costNum.ToString());

			// Show the button and its text
			UILabel btnLabel = screen.GetUINode("BuyButtonText") as UILabel;
            UILabel priceLabel = screen.GetUINode("ItemPrice") as UILabel;
            UILabel buyStr = screen.GetUINode("BuyStr") as UILabel;
            UINode itemCostPanel = screen.GetUINode("ItemCostPanel");
            // With enough items, only the use text shows. With too few, the button reads
            // buy-and-use or buy, and the price shown is the normal price times the full costNum:
            // a price of 40 with costNum 3 shows 120.
            if (itemData.itemCount >= confirmingData.costNum)
            {
                String useBtn = StringUtil.GetString("confirmDialog.use");
                buyStr.SetData(useBtn);
                btnLabel.gameObject.SetActive(false);
                itemCostPanel.gameObject.SetActive(false);
            }
            else
            {
                if (confirmingData.bItemCanUse)
                {
                    String buyAndUse = StringUtil.GetString("confirmDialog.buyAnduse");
                    btnLabel.SetData(buyAndUse);
                }
                else
                {
                    String buy = StringUtil.GetString("confirmDialog.buy");
                    btnLabel.SetData(buy);
                }
                priceLabel.SetData(itemData.GetPriceNormal() * confirmingData.costNum);
                itemCostPanel.gameObject.SetActive(true);
                buyStr.gameObject.SetActive(false);
            }

            // Update the sprite
			UIReference textureRef = screen.GetUINode("ItemTex") as UIReference;
			UISpriteAtlas textureNode = textureRef.refObject as UISpriteAtlas;
			textureNode.SetData(itemData.itemID);
		}
	}

	private void OnClose(GameObject obj)
	{
        PopState();
        DoCallBack( false );
	}

	private void OnBuyOrUseItem(GameObject obj)
	{
		// The gem check counts only the shortfall at the sale price: costNum 3, itemCount 1 and a
		// sale price of 50 give delta 2 and cost 100.
		if(itemData.itemCount < confirmingData.costNum)
		{
			//gem warning
			int delta = confirmingData.costNum - itemData.itemCount;
			int cost = delta * itemData.GetPriceSale();
            JObject playerJson = GameState.GetDataStore("playerinfo").GetValue(string.Empty) as JObject;
			int gems = playerJson.Value<int>("gems");
			if( gems < cost )
			{
                // Too few gems closes the prompt with a false result and requests the payouts
                // screen instead.
                PopState();
                DoCallBack(false);
				ZENLANIX.Net.Request toPayout = GameState.GetRequest(GameStatePayouts.StateName);
				SendRequest(toPayout);
                SoundHelper.PlaySFX(SoundName.UI_BuyGem);
				return;
			}
		}

        if (confirmingData.bItemCanUse)
        {
            // A positive battleId selects the inventory-use call; either way the prompt stays open
            // until OnNetEvent sees the server's reply.
            if (confirmingData.battleId > 0)
            {
                ItemUtil.UseItemInventory(confirmingData.itemID, null, confirmingData.battleId);
            }
            else
            {
                ItemUtil.UseItem(confirmingData.itemID, null, confirmingData.battleId);
            }
        }
        else
        {
            // Items that can't be used here close at once and report success to the caller.
            PopState();
            DoCallBack(true);
        }
	}

	/// <summary>
	/// OnLeave doesn't clear these fields, so calling this after PopState still reaches the caller.
	/// Nulling them afterwards makes the callback fire at most once: a later call finds itemData
	/// null and short-circuits before reading confirmingData.
	/// </summary>
	private void DoCallBack(bool success)
	{
        if (itemData != null && confirmingData.callBack != null)
		{
            confirmingData.callBack(success);
		}
		itemData = null;
		confirmingData = null;
	}
}
