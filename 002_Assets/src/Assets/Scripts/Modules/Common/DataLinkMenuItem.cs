/*
 * Fills one menu entry from a GameStateMenu.MenuDataItem: sprite and label text, a disabled
 * effect, an optional highlight node, and press scaling. Entries whose sprite is "back", "retreat"
 * or "ok" register their OnClick with EscapeResponseManager once, tracked by escapeResponse.
 * OnDisable unregisters it, so a disabled entry stops answering escape.
 */
using System;
using ZENLANIX;
using ZENLANIX.UI;

/// <summary>
/// menu state menu item datalink.
/// </summary>
public class DataLinkMenuItem : UIDataLink
{
    /// <summary>
    /// Cached on the first data change; if the GameObject has no UINode, the update is skipped.
    /// </summary>
    UINode node_ = null;
    bool escapeResponse = false;
    public override void OnDataChanged(object data)
    {
        if (null == node_)
        {
            node_ = base.GetComponent<UINode>();
        }
        if (null == node_)
        {
            return;
        }        
        GameStateMenu.MenuDataItem item = data as GameStateMenu.MenuDataItem;
        if (null == item)
        {
            return;
        }
        var uiSprite = node_.GetUINode("Menu_Sprite");
        var uiLabel = node_.GetUINode("Menu_Desc");
        uiSprite.SetData(item.spriteName);
        uiLabel.SetData(item.text);
        node_.effect = item.disable ? 1 : 0;
        // The highlight node is only ever switched on; nothing in this class turns it off.
        if (item.effect)
        {
            var effect = node_.GetUINode("ID_Effect");
            effect.gameObject.SetActive(true);
        }
        if (null != item)
        {
            if (item.spriteName.Equals("back")
                || item.spriteName.Equals("retreat")
                || item.spriteName.Equals("ok"))
            {
                // The flag keeps repeated data changes from registering the same GameObject twice.
                if (!escapeResponse)
                {
                    escapeResponse = true;

                    EscapeResponseManager.RegisterResponse(this.gameObject, "OnClick");
                }
            }
        }
    }

    /// <summary>
    /// Emits the item as an "OnClick" action unless no item is bound or the item is disabled.
    /// </summary>
    public void OnClick()
    {
        GameStateMenu.MenuDataItem item = dataObject as GameStateMenu.MenuDataItem;
        if (null != item && !item.disable)
        {
            actions.Emit<GameStateMenu.MenuDataItem>("OnClick", item);
        }
    }
    /// <summary>
    /// Pressing scales the entry to 1.1 and releasing scales it to 1.15; disabled items keep their
    /// scale.
    /// </summary>
    public void OnPress(bool pressed)
    {
        GameStateMenu.MenuDataItem item = dataObject as GameStateMenu.MenuDataItem;
        if (null != item && !item.disable)
        {
            if (pressed)
            {
                node_.scaleSize = new UnityEngine.Vector2(1.1f, 1.1f);
            }
            else
            {
                node_.scaleSize = new UnityEngine.Vector2(1.15f, 1.15f);
            }
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();

        if (escapeResponse)
        {
            EscapeResponseManager.UnRegisterResponse(this.gameObject);
            escapeResponse = false;
        }
    }
}
