/*
 * Item nodes for a list live in two places: actives_, keyed by shown index, and cache_, whose
 * nodes CreateItemObject takes first. SetData turns a data-store value into count, and the count
 * and prefab setters raise change flags through SetChanged only when the value differs. Subclasses
 * call CreateItemObject and DestroyItemObject per index and ClearItemObject to drop everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZENLANIX.UI
{
    // Base of the list widgets: makes item nodes from a prefab, keeps the shown ones by index and a cache to reuse.
    [ExecuteInEditMode]
    public abstract class UIListBase : UIGroup
    {
        /// <summary>
        /// Distinct single bits (2048, 4096 and 8192) passed to SetChanged to mark which setting
        /// changed.
        /// </summary>
        public const uint FlagDataStore = 1u << 11;
        public const uint FlagListCount = 1u << 12;
        public const uint FlagPrefab = 1u << 13;

        [SerializeField, HideInInspector]
        protected UINode itemPrefab_ = null;

        [SerializeField, HideInInspector]
        protected Vector2 prefabSize_ = Vector2.one;

        [SerializeField, HideInInspector]
        protected int count_ = 0;

        /// <summary>
        /// At most one node per index. CreateItemObject depends on that, because Dictionary.Add
        /// would throw on a second node for the same index.
        /// </summary>
        protected Dictionary<int, UINode> actives_ = new Dictionary<int, UINode>();
        protected List<UINode> cache_ = new List<UINode>();

        [ExposeProperty("20_Item Prefab", 0, UI_TYPE.UI_NODE_PREFAB)]
        public UINode itemPrefab
        {
            get { return itemPrefab_; }
            set { if (itemPrefab_ != value) { itemPrefab_ = value; SetChanged(FlagPrefab); } }
        }

        [ExposeProperty("20_Item Prefab", 1, UI_TYPE.UI_VECTOR2)]
        public Vector2 prefabSize
        {
            get { return prefabSize_; }
            set { if (prefabSize_ != value) { prefabSize_ = value; SetChanged(FlagPrefab); } }
        }

        public virtual int count
        {
            get { return count_; }
            set { if (count_ != value) { count_ = value; SetChanged(FlagListCount); } }
        }

        // Takes an item node for the index: the shown one, else one from the cache, else a new copy of the prefab.
        protected virtual UINode CreateItemObject(int index)
        {
            UINode node = null;
            // An index that is already shown returns its node unchanged, without renaming or
            // reactivating it.
            if (actives_.TryGetValue(index, out node))
            {
                return node;
            }
            if (cache_.Count > 0)
            {
                // The cache is taken from the front.
                node = cache_[0];
                cache_.RemoveAt(0);
            }
            if (node == null)
            {
                // Only a new copy gets the parent, event handler and scaleSize set. A node taken
                // from the cache keeps what it had.
                node = UnityEngine.Object.Instantiate(itemPrefab_) as UINode;
                node.transform.parent = transform;
                node.parent = this;
                node.eventHandler = this;
                node.scaleSize = prefabSize_;
            }
            // For example, a list with id "shop" names its fourth item "shop[3]".
            node.id = id + "[" + index + "]";
            node.gameObject.SetActive(true);
            actives_.Add(index, node);
            return node;
        }

        protected virtual void DestroyItemObject(int index)
        {
            UINode node = null;
            if (actives_.TryGetValue(index, out node))
            {
                actives_.Remove(index);
                // Destroy only takes effect at the end of the frame, so deactivating first hides
                // the node at once.
                node.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(node.gameObject);
            }
        }

        protected virtual void ClearItemObject()
        {
            foreach (UINode node in actives_.Values)
            {
                // DestroyImmediate also works in edit mode, where this ExecuteInEditMode component
                // runs and Destroy is not allowed. The collections are emptied after the loops,
                // since they can't be changed while being enumerated.
                UnityEngine.Object.DestroyImmediate(node.gameObject);
            }
            foreach (UINode node in cache_)
            {
                UnityEngine.Object.DestroyImmediate(node.gameObject);
            }
            actives_.Clear();
            cache_.Clear();
        }

        // A data-store value: an array gives the item count, a number is the count itself.
        public override void SetData(object data)
        {
            int n = 0;
            // Arrays and lists count their items. Other IConvertible values such as "12" or 7.0
            // are converted, and Convert.ToInt32 rounds 2.5 to 2 and 3.5 to 4. A non-numeric
            // string throws, and null or other types give 0.
            if (data is IList)
            {
                n = (data as IList).Count;
            }
            else if (data is IConvertible)
            {
                n = Convert.ToInt32(data);
            }
            count = n;
            // The data flag is raised even when count did not change.
            SetChanged(FlagDataStore);
        }
    }
}
