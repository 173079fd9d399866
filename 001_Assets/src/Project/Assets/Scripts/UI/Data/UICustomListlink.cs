/*
 * List data link that gives each list item a data link of a chosen type, bound to one element of
 * the list's data path. It also passes the list's own data to the UINode on its GameObject.
 */
namespace ZENLANIX.UI {
    using UnityEngine;
    using System;

    public class UICustomListLink : UIDataListLink {
        private UINode node_ = null;
        protected Type customType_ = null;
        
        public UICustomListLink()
        {
        }

        public override void OnDataChanged(object data) {
            if (node_ == null) {
                node_ = gameObject.GetComponent<UINode>();
            }

            if (node_ == null) {
                return;
            }

            node_.SetData(data);
        }

        public Type customType {
            get { return customType_; }
            set { customType_ = value; }
        }

        public override void LinkListItem(UINode node, int index) {
            // IsSubclassOf is strict, so a customType of UIDataLink itself is rejected as well and
            // nothing is linked.
            if (customType_ == null || !customType_.IsSubclassOf(typeof(UIDataLink))) {
                return;
            }

            UIDataLink link = node.GetComponent(customType_) as UIDataLink;
            if (link == null) {
                link = node.gameObject.AddComponent(customType_) as UIDataLink;
            }

            link.dataStoreID = dataStoreID;
            // The index suffix points the item at one element: dataPath "items" with index 3 gives
            // "items[3]".
            link.dataPath = dataPath + "[" + index + "]";
            link.actions = actions;
            link.Sync();
        }

        /// <summary>
        /// Gets or adds the list link on the node, sets its item type, store and path, empties its
        /// actions and syncs it.
        /// </summary>
        public static UICustomListLink Link<T>(UINode go, string dsID, string path) where T : UIDataLink {
            UICustomListLink link = go.GetComponent<UICustomListLink>();
            if (link == null) {
                link = go.gameObject.AddComponent<UICustomListLink>();
            }

            link.customType = typeof(T);
            link.dataStoreID = dsID;
            link.dataPath = path;

            link.actions.Clear();
            link.Sync();

            return link;
        }
    }
}
