/*
 * Shows one small reward entry as either a card or an item, chosen by isCard. For a card it writes
 * the card into the DataStoreRewardCard store and links the portrait to that store's root. For an
 * item it fills the name, "x" plus the count, and the icon sprite.
 */
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX;

public class ArenaSmallItemDataLink : UIDataLink
{
    private ArenaRewardSmallItem itemData;
    private UINode itemNode;
    private UINode cardNode;
    private UILabel itemNum;
    private UILabel itemName;
    private UIReference itemIcon;

    public override void OnDataChanged(object data)
    {
        itemData = data as ArenaRewardSmallItem;

        if (itemData == null)
        {
            return;
        }

        UINode go = GetComponent<UINode>();

        itemNode = go.GetUINode("Item");
        cardNode = go.GetUINode("card");
        itemNum = go.GetUINode("ItemNum") as UILabel;
        itemName = go.GetUINode("ItemName") as UILabel;
        itemIcon = go.GetUINode("ItemIcon") as UIReference;
        
        SetContent();
    }

    /// <summary>
    /// If the chosen field is null, an error is logged and the method returns before changing which
    /// node is visible.
    /// </summary>
    private void SetContent()
    {
        if (itemData.isCard)
        {
            //card
            if (itemData.card == null)
            {
                Debug.LogError("card must not be null!!");
                return;
            }

            itemNode.gameObject.SetActive(false);
            cardNode.gameObject.SetActive(true);

            // The store is looked up by name, so every card entry writes into the same store. The
            // card is written before the portrait is linked to it.
            DataStore store = Facade.Instance.dataStoreManager.GetDataStore("DataStoreRewardCard");
            if (store != null)
            {
                store.SetValue(string.Empty, itemData.card);

                UIReference reference = cardNode.GetUINode("CardPortrait") as UIReference;
                UINode portraitNode = reference.refObject;
                UIDataLinkPortrait.Link(portraitNode, "DataStoreRewardCard", string.Empty);
            }
            
        }
        else
        {
            //item
            if (itemData.item == null)
            {
                Debug.LogError("item must not be null!!");
                return;
            }

            itemNode.gameObject.SetActive(true);
            cardNode.gameObject.SetActive(false);

            itemName.SetData(itemData.item.fix_name);
            // A count of 3 shows as "x3".
            itemNum.SetData("x" + itemData.item.count);

            UISpriteAtlas sprite = itemIcon.refObject as UISpriteAtlas;
            sprite.SetData(itemData.item.fix_icon);
        }
    }
}
