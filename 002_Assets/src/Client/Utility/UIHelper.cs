/*
 * Shortcuts for showing, filling, colouring and click-wiring UI nodes that tolerate a null node,
 * doing nothing or returning false in that case.
 */
using ZENLANIX;
using ZENLANIX.UI;
using UnityEngine;

public static class UIHelper
{
    public static void Visiable(UINode node, bool bVisiable)
    {
        if (null == node)
        {
            return;
        }

        node.gameObject.SetActive(bVisiable);
    }

    public static bool IsVisiable(UINode node)
    {
        if (null == node)
        {
            return false;
        }

        // activeSelf reports the node's own flag, so this returns true even when a parent is
        // inactive.
        return node.gameObject.activeSelf;
    }

    public static void SetData(UINode node, object data)
    {
        if (null == node)
        {
            return;
        }

        node.SetData(data);
    }

    public static void SetLabelColor(UINode node, string name)
    {
        UILabel label = node as UILabel;
        if (null == label || null == label.setting)
        {
            return;
        }

        // Unknown colour names leave the label's colour unchanged.
        UISetting.UIColor color = label.setting.GetUIColor(name);
        if (color != null)
        {
            label.color = color.color;
        }
    }

    public static void SetClick(UINode node, UIEventListener.VoidDelegate click)
    {
        if (null == node)
        {
            return;
        }

        UIEventListener listener = UIEventListener.Get(node.gameObject);
        // Assignment replaces any earlier click handler on the node.
        listener.onClick = click;
    }
}
