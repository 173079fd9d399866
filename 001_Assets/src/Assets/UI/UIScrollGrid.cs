/*
 * Shows a virtualized grid: only items whose indices fall in the visible window are active, and
 * hidden nodes are reused from cache_. focus_ is a fractional line index along the scroll axis
 * that OnDrag advances. UpdateRender calls UpdateFocus, which may snap focus_ or pull it back into
 * range and recomputes window_. It then recycles active items outside the window and creates and
 * positions the items inside it. column_ is the number of items per line across the scroll axis.
 * GetScrollSize and GetScrollPosition estimate content extent and offset from the bounds of the
 * last created item.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace ZENLANIX.UI
{
	[ExecuteInEditMode]
	public class UIScrollGrid : UIListBase
	{
		[SerializeField, HideInInspector]
		protected UIScrollList.ScrollDirection direction_;
		
		[SerializeField, HideInInspector]
		protected float speed_ = 0.1f;
		
		[SerializeField, HideInInspector]
		protected float spacing_ = 10.0f;
		
		[SerializeField,HideInInspector]
		protected bool snap_ = false;
		
		[SerializeField,HideInInspector]
		protected int column_ = 3;
		
		/// <summary>
		/// -1 matches no index, so the next NofityFocusEvent always fires.
		/// </summary>
		int lastFocus = -1;
		
		/// <summary>
		/// Fractional line (row or column) index at the view's pivot; line n holds items n*column_
		/// to n*column_+column_-1.
		/// </summary>
		private float focus_;

		private Action<int> onFocus_;
		
		/// <summary>
		/// x is the first item index and y is one past the last, already multiplied by column_.
		/// </summary>
		private Vector2 window_ = Vector2.zero;
		
		/// <summary>
		/// Static scratch list shared by all grids and cleared at the start of each use. It lets
		/// keys be removed from actives_ after iterating it, not during.
		/// </summary>
		static List<int> tempList = new List<int>(); 
		
		[ExposeProperty("21_Scroll Info", 0, UI_TYPE.UI_VECTOR)]
		public UIScrollList.ScrollDirection direction
		{
			get 
			{
				return direction_;
			}
			set 
			{
				if (direction_ != value)
				{
					direction_ = value;
				}
			}
		}
		
		[ExposeProperty("21_Scroll Info", 1, UI_TYPE.UI_BOOL)]
		public bool snap
		{
			get 
			{
				return snap_;
			}
			set 
			{
				if (snap_ != value)
				{
					snap_ = value;
				}
			}
		}
		
		[ExposeProperty("21_Scroll Info", 2, UI_TYPE.UI_FLOAT)]
		public float spacing
		{
			get 
			{
				return spacing_;
			}
			set 
			{
				if (spacing_ != value)
				{
					spacing_ = value;
				}
			}
		}
		
		[ExposeProperty("21_Scroll Info", 3, UI_TYPE.UI_INT)]
		public int column
		{
			get 
			{
				return column_;
			}
			set 
			{
				if (column_ != value)
				{
					column_ = value;
				}
			}
		}
		
		public override bool click 
		{
		    get 
            {
		        return click_;
		    }
		    set 
            {
		 	    base.click = value;
		    }
		}
		
		public Vector2 itemSize
	    {
	        get 
            {
	            // Example: prefab 100x50, prefabSize (1,1) and spacing 10 give a step of 110x60
	            // per item.
	            Vector2 size = new Vector2(spacing_, spacing_);
	            Vector2 itemSize = Vector2.zero;
	            if (itemPrefab_ != null)
	            {
	                itemSize = itemPrefab_.size;
	                itemSize.x = itemSize.x * this.prefabSize.x;
	                itemSize.y = itemSize.y * this.prefabSize.y;
                }
	            
	            size = size + itemSize;            
	            return size;
	        }
	    }
		
		[ExposeProperty("30_DebugInfo",0 , UI_TYPE.UI_INT)]
        public override int count
        {
            get
            {
                return count_;
            }
            set 
            {
                count_ = value;
            }
        }
        [ExposeProperty("30_DebugInfo", 1, UI_TYPE.UI_FLOAT)]
		public float focus
        {
            get
            {
                return focus_;
            }
            set 
            {
                focus_ = value;
                // Resetting lastFocus makes onFocus fire again even if the rounded index does not
                // change.
                lastFocus = -1;
            }
        }
		
		public Action<int> OnFocus
        {
            get
            {
                return onFocus_;
            }
            set
            {
                onFocus_ = value;
            }
        }

		private int max_;
		private int max
		{
		    get
		    {
		        if (direction_ == UIScrollList.ScrollDirection.Vertical)
		        {
		            // Line count is ceil(count/column); for example, 10 items in 3 columns make 4
		            // lines. Both branches compute the same value.
		            max_ = Mathf.CeilToInt(count_ * 1f / column_);
		            max_ = Mathf.Max(max_,0);
		        }
		        else
		        {
		            max_ = Mathf.CeilToInt(count_ * 1f / column_);
		            max_ = Mathf.Max(max_,0);
		        }
		         
		        return max_;
		    }
		}
		protected override UINode CreateItemObject(int index)
		{
		    UINode getNode = null;
			// An index that is already active returns its node unchanged; otherwise the first
			// cached node is reused, and a new one is instantiated only when the cache is empty.
			if (!actives_.TryGetValue(index, out getNode))
            {
				if (cache_.Count > 0)
				{
				    getNode = cache_[0];
                    cache_.RemoveAt(0);
				}
                if (getNode == null)
                {
                    getNode = UnityEngine.Object.Instantiate(itemPrefab_) as UINode;
                    getNode.parent = this;
                    getNode.eventHandler = this;
                    getNode.id = id + "[" + index + "]";
                    
                    if (Application.isPlaying)
                    {
                        getNode.transform.parent = transform;
                    }
                    else
                    {
                        UITools.SetHideFlag(getNode.gameObject, HideFlags.HideAndDontSave);
                    }
                    getNode.scaleSize = prefabSize;
                }
                
                
                // Every node taken for a new index is relinked, so a reused node shows that
                // index's data.
                UIDataListLink link = GetComponent<UIDataListLink>();
                if (link != null)
                {
                    link.LinkListItem(getNode, index);
                }

                getNode.gameObject.SetActive(true);
                actives_.Add(index, getNode);
				
				// The most recently activated node serves as the size sample for GetScrollPosition
				// and GetScrollSize.
				tempNode_ = getNode;
			}
			return getNode;
		}
		UINode tempNode_;
		float tempSpeed_;
		public override void OnEnable()
		{
			base.OnEnable();
			if( !Application.isPlaying ){
			    UpdateRender();
			}
			
			click = true;
		}
		
		// Scroll事件总入口
		public override Vector2 GetScrollPosition(bool horizal)
		{
			// Vector2.one is returned when no item exists yet or when the content fits the frame.
			if( null == tempNode_ ){
					return Vector2.one;
			}
			
			Rect rect = UITools.CaculateChildrenSize2 (tempNode_);
			// The names are swapped on purpose: width holds the item's height and height holds its
			// width, matching their use below.
			float width = rect.height;
			float height = rect.width;
			
			if( direction_ == UIScrollList.ScrollDirection.Vertical ){
				rect.height = rect.height * max;
				if( frameSize.y > rect.height ){
					return Vector2.one;
				}
			}else{
				rect.width = rect.width * max;
				if( frameSize.x > rect.width ){
					return Vector2.one;
				}
			}
			
			// focus_ is rounded and clamped to a valid line, and the sample rect is shifted back
			// by that many item extents.
			int focus = Mathf.Clamp(Mathf.RoundToInt(focus_), 0, max - 1);
			
			if( horizal ){
				rect.position = new Vector2(rect.position.x - height*focus,rect.position.y);
			}else{
				rect.position = new Vector2(rect.position.x,rect.position.y - width*focus );
			}
			
			Rect wndRect;
			wndRect = new Rect();
			wndRect.width = frameSize.x;
			wndRect.height = frameSize.y;
			Vector2 tt2 = -pivot_;
			tt2.Scale(frameSize_);

			wndRect.x = tt2.x;
			wndRect.y = tt2.y;
			Vector2 size = Vector2.zero;
			if( horizal ){
				// The result is the shifted item edge relative to the window's corner at
				// -pivot*frameSize, with only the queried axis nonzero.
				size.x = rect.position.x - wndRect.position.x;
			}else{
				size.y = rect.position.y - wndRect.position.y;
			}
			return size;
		}
		
		// 查询范围事件总入口
		public override Vector2 GetScrollSize()
		{
			if( null == tempNode_ ){
					return frameSize;
			}
			Rect rt = UITools.CaculateChildrenSize2(tempNode_);
			if( direction_ == UIScrollList.ScrollDirection.Vertical ){
				 // Example: a sample item 60 tall in a vertical grid of 4 lines gives a content
				 // height of 240.
				 rt.height = rt.height * max;
			}else{
				 rt.width = rt.width * max;
			}
			return rt.size;
		}
		
		public override void OnDrag(Vector2 delta)
		{
			base.OnDrag(delta);
			
			// Converts screen pixels to UI units using the density UIScreen derived.
			delta /= UIScreen.PixelDensity;
			
			if (direction_ == UIScrollList.ScrollDirection.Horizon)
			{
				focus_ -= delta.x / itemSize.x;
			}
			else
			{
				// Example: itemSize.y 60 and a 30-unit upward drag add 0.5 to focus_.
				focus_ += delta.y / itemSize.y;
			}
		}
		
		// 总逻辑滚动方法
		private void UpdateFocus()
		{
			if (this.count_ == 0)
			{
				// Parks focus and window far below zero so no index falls in the window. Assigning
				// through the property also resets lastFocus.
				focus = window_.x = window_.y = -100000;
				return;
			}

			if (snap_)
			{
				if (isPressed_ == false)
				{
					// For as long as the mouse is not held, smoothly ease towards the target position
					float new_focus = Mathf.Clamp(Mathf.Round(focus_), 0, max - 1);
				    
					if (Application.isPlaying)
					{
					    focus_ = Mathf.SmoothDamp(focus_, new_focus, ref tempSpeed_, speed_);
					}
					else
					{
					    focus_ = new_focus;
					}
				}
			}
			
			if (snap_ == false)
			{
				// Unless we're snapping, don't allow the user to scroll into the empty area
				if (isPressed_ == false)
				{
					// Don't snap if the mouse is being dragged
					UpdateWindow();
					
					// First of all, make sure that the window is always filled to the maximum.
					if (window_.x < 0 && window_.y < count_)
					{
						// Moves focus forward by the smaller gap, in lines. Example: window -3..6,
						// count 12, column 3 gives min(3, 6)/3 = 1 line.
						float val = focus_ + Mathf.Min(-window_.x, count_ - window_.y) / column_;
						if (Application.isPlaying)
						{
						    focus_ = Mathf.SmoothDamp( focus_, val, ref tempSpeed_, speed_);
						}
						else
						{
						    focus_ = val;
						}
					}
					
					// Make sure that the focus doesn't exceed the bounds
					if (window_.y > count_ && window_.x > 0)
					{
						// The same pull in the opposite direction when the window runs past the
						// last item but leaves room at the start.
						float val = focus_ - Mathf.Min( window_.y - count_, window_.x) / column_;
						if (Application.isPlaying)
						{
						    focus_ = Mathf.SmoothDamp( focus_, val, ref tempSpeed_, speed_);
						}
						else
						{
						    focus_ = val;
						}
					}
				}
			}

			// Recalculate the grid window
			UpdateWindow();
			NofityFocusEvent();
			
		}
		
		// 计算滚动范围
		private void UpdateWindow()
		{
		    Vector2 pos = pivot_;
            pos.Scale(frameSize_);
			if (direction_ == UIScrollList.ScrollDirection.Horizon)
			{
				// Window in lines: from focus minus the pivot-side part of the frame, to focus
				// plus the rest, each divided by the item step.
				window_.x = focus_ - (pos.x / itemSize.x);
				window_.y = focus_ + (frameSize_.x - pos.x) / itemSize.x;
				if (snap_)
				{
					window_.x += this.pivot_.x;
					window_.y += this.pivot_.x;
				}
			}
			else
			{
				window_.x = focus_ - (pos.y / itemSize.y);
				window_.y = focus_ + (frameSize_.y - pos.y)/ itemSize.y;
				if (snap_)
				{
					window_.x += pivot_.y;
					window_.y += pivot_.y;
				}
			}
			
			window_.x = Mathf.FloorToInt(window_.x);
			window_.y = Mathf.CeilToInt(window_.y);
				
			window_.x *= column_;
			window_.y *= column_;
		}
		
		// 刷新当前位置接口
		public override void UpdateRender()
		{
			if (itemPrefab_ == null)
			{
				return;
			}

            UpdateFocus();
			
			// Run through all existing items
			bool hasDataStoreChanged = IsChanged(FlagDataStore);
			tempList.Clear();
            foreach(var kvp in actives_)
			{
				// Items outside the window, or past count_ after the count shrinks, are hidden and
				// returned to the cache.
				if (hasDataStoreChanged || kvp.Key < window_.x || kvp.Key >= window_.y || kvp.Key >= count_)
				{
					tempList.Add(kvp.Key);
					cache_.Add(kvp.Value);
                    kvp.Value.gameObject.SetActive(false);
				}
			}
		    foreach (var key in tempList)
		    {
                actives_.Remove(key);
		    }
			
			Vector2 itemPivot = pivot_;
			Vector2 zero = frameSize_;
            zero.x /= frameScaleSize_.x;
            zero.y /= frameScaleSize_.y;
            
            itemPivot.Scale(zero);
			
			Vector2 pivot = this.pivot_;

			Vector2 iS = itemSize;
			
			for (int i = (int)window_.x; i < (int)window_.y; i++)
			{
				// Skip indices that don't contain data
				if (i < 0 || i >= count_) 
				{
					continue;
				}
				// Get the object from the cache
				UINode node = CreateItemObject(i);
	
				Vector2 position = itemPivot;
				// Position and size the object
				float focus = ((int)(i / column_)) - focus_;
				if (direction_ == UIScrollList.ScrollDirection.Horizon)
				{
                    // iS is reused: the cross-axis component becomes the column offset, while the
                    // scroll-axis component keeps the item step.
                    iS.y = (i % column_) * itemSize.y;
					if( snap_ == false ){
							// Without snapping, items use pivot 0 along the scroll axis.
							pivot.x = 0;
                    }
					position.x = focus * iS.x;
					position.y = iS.y ;
				}
				else
				{
					iS.x = (i % column_) * itemSize.x;
					if( snap_ == false ){
							pivot.y = 0;
					}
					position.x = iS.x;
	   
					position.y = focus * iS.y;
				}
				
                node.position =  position;
				node.pivot = pivot;
			}
		}
		
		public void NofityFocusEvent()
		{
			 // Clamped by item count, not line count. onFocus_ fires only when the rounded index
			 // changes.
			 int focus = Mathf.Clamp(Mathf.RoundToInt(focus_), 0, count_ - 1);
	         
	         if( focus != lastFocus )
	         {
	             lastFocus = focus;
	             
	             if( onFocus_ != null )
	             {
	                 onFocus_(focus);
	             }

	         }
		}
				
		public override void SetData(object data)
		{
			if (data != null)
            {
                var type = System.Type.GetTypeCode(data.GetType());
                object ob1 = data;
                // Objects of type Object go to the base; Int32 and UInt32 values set the item
                // count.
                if( type == TypeCode.Object ){
                    base.SetData(data);
                }
                
                switch (type)
                {
                    case TypeCode.Int32:
		            case TypeCode.UInt32:
                    {
                        int v = System.Convert.ToInt32(ob1);
                        if (v != count)
                        {
                            count = v;
                            if( count == 0 ){
                                ClearItemObject();
                            }

                            // Marks the data store changed so the next UpdateRender recycles and
                            // relinks every active item.
                            SetChanged(FlagDataStore);
                        }
                        break;
                    }
                }
			}
			else
			{
				count = 0;
            }
		}
	}
}
