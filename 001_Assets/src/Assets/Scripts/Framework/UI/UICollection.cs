/*
 * Keeps a list of item nodes cloned from a prefab in step with a count. SetData takes the count
 * from a JSON array or any IList. The itemCount setter and UpdateRender both call CreateItem,
 * which destroys surplus nodes from the end or clones the missing ones. Each new node is handed,
 * with its index, to the nearest UIDataListLink on this object or an ancestor. Awake resets the
 * count to zero, so nodes appear only after a count is set.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace ZENLANIX.UI {
    //! 集合类型控件,包含很多子结
    public class UICollection : UIGroup {
        [SerializeField, HideInInspector]
        protected UINode itemPrefab_ = null;

        [SerializeField, HideInInspector]
        protected int nCount = 0;

        private List<UINode> mNodes = new List<UINode>();

        #region Expose Property
        [ExposeProperty("20_Item Prefab", 0)]
        public UINode itemPrefab {
            get {
                return itemPrefab_;
            }
            set {
                if (itemPrefab_ != value) {
                    itemPrefab_ = value;
                }
            }
        }

        [ExposeProperty("20_Item Counts", 0)]
        public int itemCount {
            get {
                return nCount;
            }
            set {
                if (nCount != value) {
                    nCount = value;
                    CreateItem();
                }
            }
        }
        #endregion



        void Awake() {
            base.Awake();

            nCount = 0;
        }

        void CreateItem() {
            // Shrinking from 5 nodes to 3 destroys indices 4 and then 3; equal counts also take
            // this branch and return with no change.
            if (mNodes.Count >= nCount) {
                for (int i = mNodes.Count - 1; i >= nCount; --i) {
                    if (mNodes[i] != null) {
                        // Destroy is deferred and allowed only in play mode, so edit mode uses
                        // DestroyImmediate.
                        if (Application.isPlaying) {
                            GameObject.Destroy(mNodes[i].gameObject);
                        }
                        else {
                            GameObject.DestroyImmediate(mNodes[i].gameObject);
                        }
                    }
                    mNodes.RemoveAt(i);
                }
                return;
            }

            // Without a prefab no nodes are cloned, and the list stays short of the count.
            if (itemPrefab_ != null) {
                for (int i = mNodes.Count; i < nCount; ++i) {
                    var node = GameObject.Instantiate(itemPrefab_) as UINode;
                    if (node != null) {
                        if (Application.isPlaying) {
                            // In play mode clones are parented under this collection; in edit mode
                            // they stay at the root and are marked HideAndDontSave through
                            // UITools.SetHideFlag.
                            node.transform.parent = transform;
                        }
                        else {
                            UITools.SetHideFlag(node.gameObject, HideFlags.HideAndDontSave);
                        }
						node.gameObject.SetActive(true);

                        mNodes.Add(node);

                        //尝试Link
                        UIDataListLink linker = TryGetComponent(true);
                        if (linker != null) {
                            linker.LinkListItem(node, i);
                        }
                    }
                    else {
                        Debug.LogError("CreateItem failed to create panel !!");
                    }
                }
            }
        }

        UIDataListLink TryGetComponent(bool upward) {
            if (!upward)
                return GetComponent<UIDataListLink>();
            return GetDataLinkToParanet(gameObject);
        }

        /// <summary>
        /// Walks up recursively, starting at go itself, and returns the first UIDataListLink it
        /// finds, or null once it passes the hierarchy root.
        /// </summary>
        UIDataListLink GetDataLinkToParanet(GameObject go) {
            if (go.GetComponent<UIDataListLink>() != null) {
                return go.GetComponent<UIDataListLink>();
            }

            if (go.transform.parent == null) {
                return null;
            }

            return GetDataLinkToParanet(go.transform.parent.gameObject);
        }

        public void SetItemPosition(int index, Vector2 pos) {

        }

        public override void UpdateRender() {
            CreateItem();
        }

        public override void SetData(object data) {
            if (data is JArray) {
                itemCount = (data as JArray).Count;
            }
            else if (data is System.Collections.IList) {
                itemCount = (data as System.Collections.IList).Count;
            }
            else {
                itemCount = 0;
            }
        }
    }
}
