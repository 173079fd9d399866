/*
 * Data link for lists; a list calls LinkListItem for each item it creates, passing the item's
 * index.
 */
namespace ZENLANIX.UI {
    using UnityEngine;
    using ZENLANIX.DS;

    public abstract class UIDataListLink : UIDataLink
    {
        public abstract void LinkListItem(UINode go, int index);
    }
}
