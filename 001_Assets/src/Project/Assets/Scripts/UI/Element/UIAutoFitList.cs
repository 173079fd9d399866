/*
 * List that builds its items from a prefab and lays them end to end along one axis with a fixed
 * gap. Items are created lazily in UpdateRender, at most ten per call, taken from cache_ when
 * possible, and stored in actives_ keyed by index. Lowering count passes items past the new end to
 * DestroyItemObject. Each new item is bound to data through the UIDataListLink on the same object,
 * if there is one.
 */
namespace ZENLANIX.UI {
    using UnityEngine;
    using System.Collections.Generic;

    public class UIAutoFitList : UIListBase
    {
        public enum ScrollDirection
        {
            Horizon,
            Vertical,
        }


        [SerializeField]
        [HideInInspector]
        protected ScrollDirection direction_ = ScrollDirection.Horizon;

        [SerializeField]
        [HideInInspector]
        protected Vector2 space_ = new Vector2(5f, 5f);

        public UIAutoFitList()
        {
        
        }

        [ExposeProperty("21_Scroll Info", 0, 0)]
        public ScrollDirection direction {
            get { return direction_; }
            // Only stores the value; items move the next time UpdateChildPosition runs.
            set {
                if (direction_ != value) {
                    direction_ = value;
                }
            }
        }
        [ExposeProperty("30_DebugInfo", 0, 0)]
        public override int count {
            get { return count_; }
            set {
                // Negative counts clamp to 0. Keys outside [0, value) are collected into es first
                // and destroyed after the enumeration ends. Raising the count creates nothing
                // here; UpdateRender adds the missing items later.
                value = Mathf.Max(0, value);
                if (count_ != value) {
                    List<int> es = new List<int>();
                    foreach (var x in actives_) {
                        if (x.Key < 0 || x.Key >= value) {
                            es.Add(x.Key);
                        }
                    }
                    foreach (var x in es) {
                        DestroyItemObject(x);
                    }

                    count_ = value;
                }
            }
        }
        [ExposeProperty("22_Space Info", 0, 0)]
        public Vector2 space {
            get { return space_; }
            set {
                space_ = value;
            }
        }
        // Item Object


        protected override void ClearItemObject() {
            // Objects are gathered from both cache_ and actives_ before any of them is destroyed,
            // and then both collections are emptied.
            List<GameObject> deleted = new List<GameObject>();
            foreach (var item in cache_) {
                deleted.Add(item.gameObject);
            }
            
            foreach (UINode item in actives_.Values) {
                deleted.Add(item.gameObject);
            }
            
            foreach (var item in deleted) {
                DestroyImmediate(item);
            }
            
            deleted.Clear();
            cache_.Clear();
            actives_.Clear();        
        }

        protected override UINode CreateItemObject(int index)
        {
            UINode item = null;

            // If an item already exists for the index, that item is returned unchanged.
            if (!actives_.TryGetValue(index, out item)) {
                
                // Takes the first cached item if there is one; a reused item keeps the parent,
                // handler and id it got when it was first built.
                if (cache_.Count > 0) {
                    item = cache_[0];
                    cache_.RemoveAt(0);
                } 

                if (item == null) {
                    item = Instantiate(itemPrefab_) as UINode;
                    item.parent = this;
                    item.eventHandler = this;
                    // Ids combine the list's id with the index, for example "list[2]".
                    item.id = id + "[" + index + "]";

                    // not in editor mode
                    if (Application.isPlaying) {
                        item.transform.parent = transform;
                    } else {
                        // In edit mode the item is not parented; it is hidden from the hierarchy
                        // and never saved with the scene.
                        UITools.SetHideFlag(item.gameObject, HideFlags.HideAndDontSave);
                    }
                }

                UIDataListLink dataLink = GetComponent<UIDataListLink>();
                if (dataLink != null) {
                    // The data link binds the item before the item is shown and sized.
                    dataLink.LinkListItem(item, index);
                }

                item.gameObject.SetActive(true);
                item.UpdateSize();
                
                actives_.Add(index, item);
            }
            
            return item;
        }

        /// <summary>
        /// Lays out the active items in actives_ enumeration order, adding the gap before each
        /// item, so the first item also starts one gap in. Horizontal with space 5 and widths 100
        /// and 80: x is 5, then 110. Only the chosen axis advances; the other coordinate stays 0.
        /// </summary>
        public void UpdateChildPosition() {
            Vector2 localPos = Vector2.zero;
            Vector2 lastSize = Vector2.zero;
            foreach (var item in actives_) {
                if (direction_ == ScrollDirection.Horizon) {
                    localPos.x += space_.x;
                    lastSize.x = item.Value.frameSize.x;
                } else {
                    localPos.y += space_.y;
                    lastSize.y = item.Value.frameSize.y;
                }

                item.Value.position = localPos;
                localPos += lastSize;
            }
        }

        public override void UpdatePosition(Vector2 offset = new Vector2())
        {
            base.UpdatePosition(offset);
            // Repositions only when FlagListCount is marked as changed.
            if (IsChanged(FlagListCount)) {
                UpdateChildPosition();
            }
        }

        public override void UpdateRender()
        {
            // Creates items at indices from actives_.Count upward, at most ten per call: a count
            // of 25 takes three calls, creating 0–9, 10–19 and 20–24.
            if (itemPrefab_ != null && count_ > actives_.Count) {
                int maxCreate = 10;
                while (actives_.Count < count_ && maxCreate > 0) {
                    --maxCreate;
                    CreateItemObject(actives_.Count);
                }

                SetChanged(FlagListCount);
                UpdateChildPosition();
            }
        }
    }
}
