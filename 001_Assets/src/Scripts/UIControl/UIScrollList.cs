/*
 * Lays out a single-axis list of pooled item nodes around a fractional focus index, enlarging
 * items near the focus and recycling those out of view. Dragging moves focus_ by the drag distance
 * divided by the item pitch. Each UpdateRender first settles focus_, either snapping it to an
 * index or pulling the list back from an overhanging end, and recomputes window_, the index range
 * the frame covers. It then caches nodes outside that range and reuses or creates nodes inside it,
 * placing and scaling each by its distance from focus. Whenever the rounded focus index changes, a
 * focus callback is invoked.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace ZENLANIX.UI
{
    /// <summary>
    /// Scroll list widget.
    /// Use UIDataListLink to get data.
    /// </summary>
    [ExecuteInEditMode]
    public class UIScrollList : UIListBase
    {
        public enum ScrollDirection
        {
            Horizon = 0,
            Vertical
        }

        [HideInInspector, SerializeField] // Setting
        protected ScrollDirection direction_ = ScrollDirection.Horizon;

        /// <summary>
        /// Smoothing time handed to Mathf.SmoothDamp when focus_ eases toward a target during play.
        /// </summary>
        [HideInInspector, SerializeField] // Setting
        protected float speed_ = 0.1f;

        [HideInInspector, SerializeField] // Setting
        protected float spacing_ = 10;

        [HideInInspector, SerializeField] // Setting
        protected bool snap_;
        
        /// <summary>
        /// Scale of the item exactly at the focus; the focusScale setter clamps it to at least 1.
        /// </summary>
        [SerializeField, HideInInspector] // Setting
        protected float focusScale_ = 1;

        /// <summary>
        /// How fast scale falls off away from focus; 0 gives every item in the window focusScale_.
        /// </summary>
        [SerializeField, HideInInspector] // Setting
        protected float gradient_ = 1;

        // Temp
        private float focus_;
        private Action<int> onFocus_;
        /// <summary>
        /// Last node made active by CreateItemObject; GetScrollPosition and GetScrollSize measure
        /// it as the size of one item.
        /// </summary>
        private UINode tempNode_;
        /// <summary>
        /// Velocity state that SmoothDamp carries between frames, shared by all three easing
        /// targets in UpdateFocus.
        /// </summary>
        private float tempSpeed_;
        /// <summary>
        /// Last index reported by NofityFocusEvent; -1 forces the next report.
        /// </summary>
        private int lastFocus = -1;
        /// <summary>
        /// Fractional first (x) and last (y) item index covered by the frame, set by UpdateWindow.
        /// </summary>
        private Vector2 window_ = Vector2.zero;
        /// <summary>
        /// Static scratch list of keys to drop from actives_, needed because a dictionary can't
        /// change while it is enumerated; shared by every instance.
        /// </summary>
        private static List<int> tempList = new List<int>();

        // Fun
        [ExposeProperty("21_Scroll Info", 0)]
        public ScrollDirection direction
        {
            get { return direction_; }
            set { if ( direction_ != value ) { direction_ = value; } }
        }

        [ExposeProperty("21_Scroll Info", 1)]
        public bool snap
        {
            get { return snap_; }
            set { if ( snap_ != value ) { snap_ = value; } }
        }

        [ExposeProperty("21_Scroll Info", 2)]
        public float spacing
        {
            get {return spacing_;}
            set { if ( spacing_ != value ) { spacing_ = value; }}
        }

        [ExposeProperty("21_Scroll Info", 3)]
        public float focusScale
        {
            get { return focusScale_; }
            set { if ( focusScale_ != value ) { focusScale_ = Mathf.Max(value, 1.0f); }}
        }

        [ExposeProperty("21_Scroll Info", 4)]
        public float gradient
        {
            get { return gradient_; }
            set { if ( gradient_ != value ) { gradient_ = Mathf.Max(value, 0); }}
        }

        public override bool click
        {
            get { return click_; }
            set
            {
                base.click = value;
            }
        }

        /// <summary>
        /// Pitch between neighboring items is the prefab size scaled by prefabSize plus spacing_;
        /// e.g. a 100x40 prefab at prefabSize (1,1) with spacing 10 gives (110, 50), and with no
        /// prefab it is just (spacing, spacing).
        /// </summary>
        public Vector2 itemSize
        {
            get 
            {
                Vector2 size = new Vector2(spacing_, spacing_);
                Vector2 item = Vector2.zero;

                if ( itemPrefab_ != null )
                {
                    item = itemPrefab_.size;
                    item.x *= prefabSize.x;
                    item.y *= prefabSize.y;
                }
                size += item;

                return size;
            }
        }

        [ExposeProperty("30_DebugInfo", 0)]
        public override int count
        {
            get { return count_; }
            set { count_ = value; }
        }

        [ExposeProperty("30_DebugInfo", 1)]
        public float focus
        {
            get { return focus_; }
            // Setting focus directly resets lastFocus so the next update reports the index even if
            // it rounds to the same value.
            set {focus_ = value; lastFocus = -1; }
        }

        public Action<int> OnFocus
        {
            get { return onFocus_; }
            set { onFocus_ = value; }
        }
        /// <summary>
        /// An index that already has an active node returns that node unchanged. Otherwise the
        /// first cached node is reused, or the prefab is instantiated, and the node is linked,
        /// activated and recorded in actives_. Only fresh instances get parent, event handler and
        /// id, so a reused node keeps the id of the index it was first built for.
        /// </summary>
        protected override UINode CreateItemObject(int index)
        {
            UINode node = null;
            if ( !actives_.TryGetValue(index, out node) )
            {
                if ( cache_.Count > 0 )
                {
                    node = cache_[0];
                    cache_.RemoveAt(0);
                }
                if ( node == null )
                {
                    node = GameObject.Instantiate(itemPrefab_) as UINode;
                    node.parent = this;
                    node.eventHandler = this;
                    node.id = id + "[" + index + "]";
                    // Outside play mode a new node is not parented here but hidden from the
                    // inspector and hierarchy instead.
                    if ( Application.isPlaying )
                    {
                        node.transform.parent = transform;
                    }
                    else
                    {
                        UITools.SetHideFlag(node.gameObject, HideFlags.HideInInspector | HideFlags.HideInHierarchy);
                    }
                }

                // Data is linked on every activation, reused nodes included, so each shows the
                // data of its new index.
                UIDataListLink link = GetComponent<UIDataListLink>();
                if ( link != null )
                {
                    link.LinkListItem(node, index);
                }

                node.gameObject.SetActive(true);
                actives_.Add(index, node);

                tempNode_ = node;
            }
            return node;
        }

        #region Override
        
        public override void OnEnable()
        {
            base.OnEnable();
            if ( !Application.isPlaying )
            {
                UpdateRender();
            }
            click = true;
        }

        /// <summary>
        /// Measures one item from tempNode_ and treats the content as count such items along the
        /// requested axis. It shifts the item box back by the rounded focus index and returns the
        /// box's offset from the frame's lower corner, where the frame origin is -pivot_ times
        /// frameSize_.
        /// </summary>
        public override Vector2 GetScrollPosition(bool horizal)
        {
            if (null == tempNode_ )
            {
                return Vector2.one;
            }
            Rect box = UITools.CaculateChildrenSize2(tempNode_);
            float height = box.height;
            float width = box.width;
            float totalHeight = horizal ? box.width * count : box.height * count;

            if ( horizal ) { box.width = totalHeight; } else { box.height = totalHeight; }
            // Content that fits inside the frame, or no item created yet, reports Vector2.one
            // instead of a position.
            if ( (horizal ? frameSize.x : frameSize.y) > totalHeight )
            {
                return Vector2.one;
            }

            int fidx = Mathf.Clamp(Mathf.RoundToInt(focus_), 0, count_ - 1);

            if ( horizal )
            {
                box.position = new Vector2(box.position.x - width * fidx, box.position.y);
            }
            else
            {
                box.position = new Vector2(box.position.x, box.position.y - height * fidx);
            }

            Rect frame = new Rect();
            frame.width = frameSize.x;
            frame.height = frameSize.y;
            Vector2 drawOffset = -pivot_;
            drawOffset.Scale(frameSize_);
            frame.x = drawOffset.x;
            frame.y = drawOffset.y;

            // Only the scrolled axis is set; e.g. horizontal, item width 100, focus 2.4 rounds to
            // 2, box.x 0 becomes -200, a 300-wide frame with pivot x 0.5 starts at -150, giving
            // pos.x -50.
            Vector2 pos = Vector2.zero;
            if ( horizal )
            {
                pos.x = box.position.x - frame.position.x;
            }
            else
            {
                pos.y = box.position.y - frame.position.y;
            }
            return pos;
        }

        /// <summary>
        /// Content size is one measured item multiplied by count along direction_, the other axis
        /// staying one item; before any item exists it falls back to frameSize.
        /// </summary>
        public override Vector2 GetScrollSize()
        {
            if (null == tempNode_ )
            {
                return frameSize;
            }
            Rect box = UITools.CaculateChildrenSize2(tempNode_);
            if ( direction_ == ScrollDirection.Vertical )
            {
                box.height = box.height * count;
            }
            else
            {
                box.width = box.width * count;
            }
            return box.size;
        }

        /// <summary>
        /// The delta is divided by UIScreen.PixelDensity and then by the pitch to count items; e.g.
        /// at density 1 a drag of -220 in x with itemSize.x 110 raises focus_ by 2, while vertical
        /// drag is added rather than subtracted.
        /// </summary>
        public override void OnDrag(Vector2 delta)
        {
            base.OnDrag(delta);
            delta /= UIScreen.PixelDensity;
            if ( direction_ == ScrollDirection.Horizon )
            {
                focus_ -= delta.x / itemSize.x;
            }
            else
            {
                focus_ += delta.y / itemSize.y;
            }
        }
        #endregion

        #region Updates
        /// <summary>
        /// Settles focus_ only while the list isn't pressed, then refreshes window_ and reports the
        /// focus index.
        /// </summary>
        void UpdateFocus()
        {
            if ( count_ == 0 )
            {
                // With no items, focus and both window edges get the same far negative value, and
                // the focus setter resets lastFocus; the render loop then skips that single
                // negative index.
                focus = window_.x = window_.y = -100000;
                return ;
            }
            if ( snap_ && !isPressed_ )
            {
                // The target is the nearest valid index, e.g. focus 3.6 with 5 items targets 4 and
                // 7.2 also targets 4; outside play mode focus_ jumps straight there.
                float nfv = Mathf.Clamp(Mathf.Round(focus_), 0, count_ - 1);
                if (Application.isPlaying)
                {
                    focus_ = Mathf.SmoothDamp(focus_, nfv, ref tempSpeed_, speed_);
                } 
                else
                {
                    focus_ = nfv;
                }
            }
            if ( !snap_ && !isPressed_ )
            {
                UpdateWindow();
                // Start overhang: the window begins before index 0 but ends before count_, so
                // focus moves forward by the smaller of the overhang and the room at the end; e.g.
                // window (-1.5, 2.5) with 10 items moves focus by +1.5.
                if ( window_.x < 0 && window_.y < count_ )
                {
                    float nfv = focus_ + Mathf.Min(-window_.x, count_ - window_.y);
                    if (Application.isPlaying)
                    {
                        focus_ = Mathf.SmoothDamp(focus_, nfv, ref tempSpeed_, speed_);
                    }
                    else
                    {
                        focus_ = nfv;
                    }
                }
                // End overhang mirrors this: window (8, 11) with 10 items moves focus back by
                // min(1, 8) = 1.
                if ( window_.y > count_ && window_.x > 0 )
                {
                    float nfv = focus_ - Mathf.Min((window_.y - count), window_.x);
                    if (Application.isPlaying)
                    {
                        focus_ = Mathf.SmoothDamp(focus_, nfv, ref tempSpeed_, speed_);
                    }
                    else
                    {
                        focus_ = nfv;
                    }
                }
            }

            // Recomputed after any correction so rendering uses the window for the final focus_.
            UpdateWindow();

            NofityFocusEvent();
        }

        /// <summary>
        /// The frame part before the pivot and the part after it are each converted to item counts
        /// by the pitch. E.g. horizontal frame 330 wide, pivot x 0.5, pitch 110 and focus 4 give
        /// window (2.5, 5.5). Snap mode then shifts both ends by pivot_ along the axis, here to (3,
        /// 6).
        /// </summary>
        void UpdateWindow()
        {
            Vector2 pivotOffset = pivot_;
            pivotOffset.Scale(frameSize_);
            if ( direction_ == ScrollDirection.Horizon )
            {
                window_.x = focus_ - pivotOffset.x / itemSize.x;
                window_.y = focus_ + (frameSize_.x - pivotOffset.x) / itemSize.x;
                if ( snap_ )
                {
                    window_.x += pivot_.x;
                    window_.y += pivot_.x;
                }
            }
            else
            {
                window_.x = focus_ - pivotOffset.y / itemSize.y;
                window_.y = focus_ + (frameSize_.y - pivotOffset.y) / itemSize.y;
                if (snap_ )
                {
                    window_.x += pivot_.y;
                    window_.y += pivot_.y;
                }
            }
        }
        public override void UpdateRender()
        {
            if ( itemPrefab_ == null )
            {
                return ;
            }

            UpdateFocus();

            // When the data store changed, every active node is recycled so all visible indices
            // are rebuilt and relinked below.
            bool dataChanged = IsChanged(new uint[]{ FlagDataStore });

            tempList.Clear();
            // Nodes outside floor(window_.x) to floor(window_.y), or at or past count_, are
            // deactivated and moved to cache_; their keys are removed after the loop.
            foreach ( var kv in actives_ )
            {
                if ( dataChanged )
                {
                    tempList.Add(kv.Key);
                    cache_.Add(kv.Value);
                    kv.Value.gameObject.SetActive(false);
                }
                else if ( kv.Key < Mathf.FloorToInt(window_.x) || kv.Key > Mathf.FloorToInt(window_.y) || kv.Key >= count_ )
                {
                    tempList.Add(kv.Key);
                    cache_.Add(kv.Value);
                    kv.Value.gameObject.SetActive(false);
                }
            }
            foreach ( int key in tempList )
            {
                actives_.Remove(key);
            }

            // drawOffset is the pivot point within the frame in unscaled units, dividing out
            // frameScaleSize_; every item's position starts from it.
            Vector2 drawOffset = pivot_;
            Vector2 realSize = frameSize_;
            realSize.x /= frameScaleSize_.x;
            realSize.y /= frameScaleSize_.y;
            drawOffset.Scale(realSize);

            // Items step along one axis only; without snap the item pivot on that axis is 0, so
            // items are placed by their lower edge, while snap keeps the frame pivot.
            Vector2 itempivot = pivot_;
            Vector2 itemoffset = itemSize;
            if ( direction_ == ScrollDirection.Horizon )
            {
                itemoffset.y = 0;
                if ( !snap_ )
                {
                    itempivot.x = 0;
                }
            }
            else
            {
                itemoffset.x = 0;
                if ( !snap_ )
                {
                    itempivot.y = 0;
                }
            }

            // Scale drops linearly from focusScale_ by subScale per item of distance; e.g.
            // focusScale 1.5, gradient 1 and a 4-item window give subScale 0.125, so an item 2
            // away gets 1.25.
            float incScale = focusScale_ - 1;
            float subScale = incScale * gradient_ / (window_.y - window_.x);

            // Visits every whole index the window touches, skipping those outside 0 to count_-1.
            for ( int i = Mathf.FloorToInt(window_.x); i <= Mathf.FloorToInt(window_.y); i ++ )
            {
                if ( i < 0 || i >= count_ )
                {
                    continue;
                }
                UINode item = CreateItemObject(i);
                Vector2 offset = drawOffset;
                float deltaPos = Mathf.Abs(i - focus_);
                Vector2 size = Vector2.one * (focusScale_ - deltaPos * subScale);
                // The offset is the integral of that scale over the distance, d + 0.5*(2*incScale
                // - subScale*d)*d pitches, signed by side. With the numbers above, an item 2 after
                // focus sits 2 + 0.5*(1 - 0.25)*2 = 2.75 pitches away, so larger items near focus
                // push neighbors outward.
                offset +=(Mathf.Sign(i-focus_) * (deltaPos + 0.5f *(incScale +incScale - subScale * deltaPos) * deltaPos))* itemoffset;

                item.position = offset;
                item.pivot = itempivot;
                item.scaleSize = size;
            }
        }

        #endregion

        /// <summary>
        /// Rounds and clamps focus_ to an index and invokes onFocus_ only when it differs from the
        /// last report, so dragging within one item fires nothing.
        /// </summary>
        public void NofityFocusEvent()
        {
            int index = Mathf.Clamp(Mathf.RoundToInt(focus_), 0, count_ - 1);
            if ( index != lastFocus )
            {
                lastFocus = index;
                if ( onFocus_ != null )
                {
                    onFocus_(index);
                }
            }
        }
    }
}
