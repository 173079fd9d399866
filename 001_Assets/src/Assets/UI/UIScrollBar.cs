/*
 * Drives a scrollbar thumb (mSpan) and an optional background (mBk) from a target UINode's scroll
 * extent and offset. UpdateRender polls the target's GetScrollSize and GetScrollPosition. When
 * either differs from the cached mTargetSize or mTargetPosition, it calls SetDocumentSize, which
 * sizes the thumb by view/content and places it by offset/content. It disables thumb and
 * background when the content fits in the view. Dragging the thumb, hooked up in Start, scales the
 * drag into content units and passes it to the target's SetScroll. Direction selects whether the x
 * or the y axis is used throughout.
 */
using UnityEngine;
using System;

using ZENLANIX.UI;

public class UIScrollBar : UIGroup
{
	public enum Direction{
		Horizal,
		Vertical,
	}
	
	[SerializeField, HideInInspector]
	UIScrollBar.Direction mDirection = UIScrollBar.Direction.Horizal;
	
	[SerializeField,HideInInspector]
	UINode mSpan;
	
	[HideInInspector,SerializeField]
	UINode mBk;
	
	[HideInInspector,SerializeField]
	bool mShowWhenNoSpan = false;
	
	[SerializeField, HideInInspector]
    float mMoveSpeed = 2.0F;
	
	/// <summary>
	/// Runtime only and not serialized; set through targetNode or SetDocumentTarget.
	/// </summary>
	UINode mNodeTarget;
	/// <summary>
	/// Last content size seen. ValidPos and the drag scaling also use it, and zero means no size is
	/// known yet.
	/// </summary>
	Vector2 mTargetSize;
	Vector2 mTargetPosition;
	
	float mSpanWidth;
	
	[ExposeProperty("20_ScrollBar Info", 0, UI_TYPE.UI_BOOL)]
	public UIScrollBar.Direction direction
	{
		get{
			return mDirection;
		}
		set{
			if( mDirection != value ){
				mDirection = value;
			}
		}
	}
	
	[ExposeProperty("20_ScrollBar Info",3, UI_TYPE.UI_NODE)]
	public UINode spanButton{
		get{
			return mSpan;
		}
		set{
			if( mSpan != value ){
				mSpan = value;
			}
		}
	}
	
	[ExposeProperty("20_ScrollBar Info",4, UI_TYPE.UI_NODE)]
	public UINode scrollbarBackground{
		get{
			return mBk;
		}
		set{
			if( mBk != value ){
				mBk = value;
			}
		}
	}
	
	[ExposeProperty("20_ScrollBar Info",5,UI_TYPE.UI_BOOL)]
    public bool shownWhenNoSpan
    {
        get 
        {
            return mShowWhenNoSpan;
        }
        set 
        {
            if (mShowWhenNoSpan != value)
            {
                mShowWhenNoSpan = value;
            }
        }
    }
    [ExposeProperty("20_ScrollBar Info", 5, UI_TYPE.UI_BOOL)]
    public float moveSpeed
    {
        get
        {
            return mMoveSpeed;
        }
        set
        {
            if (mMoveSpeed != value)
            {
                mMoveSpeed = value;
            }
        }
    }
    [ExposeProperty("20_ScrollBar Info", 6, UI_TYPE.UI_NODE)]
    public UINode targetNode
    {
       get
       {
           return mNodeTarget;
       }
       set
       {
           if (mNodeTarget != value)
           {
               // Only a different node reaches SetDocumentTarget, which also resizes the thumb at
               // once.
               SetDocumentTarget(value);
           }
       }
    }

    private void Start() 
    {
	    base.Start();
		
		if( mSpan != null ){
			// The drag handler is attached only here, so a thumb assigned after Start gets no
			// handler.
			UIEventListener.Get(mSpan.gameObject).onDrag = OnButtonSpanDrag;
		}
	}
	
	private void SetDocumentSize(Vector2 size)
    {
		// Any exception in here, for example from a null mSpan, is caught and ignored, leaving the
		// thumb as it was.
		try
		{
			if (mNodeTarget == null)
			{
				// With no target, the thumb is given half the bar's frame and placed at the
				// origin.
				mSpan.size = frameSize / 2;
				mSpan.position = Vector2.zero;
			}
			else
			{
				Vector2 offset = mNodeTarget.GetScrollPosition(mDirection == Direction.Horizal);
				
				Vector2 viewSize = this.mNodeTarget.frameSize;
				
				// While the content fits, the thumb keeps its old size and position and is only
				// hidden.
				if (!CanShowScrollBar(viewSize, size))
				{
					return;
				}
				
				offset = ValidPos(offset, viewSize);
				
				if (mDirection == Direction.Horizal)
				{
					// Example, horizontal: view 200, content 800, frame width 100 gives ratio 0.25
					// and a thumb 25 wide. An offset of -400 gives ratio 0.5, so the thumb x is
					// 200 × 0.5 = 100.
					float ratio = viewSize.x / size.x;
					ratio = Mathf.Clamp01(ratio);
					Vector2 ss = frameSize_;
					ss.x *= ratio;
					mSpan.size = ss;
					ss = Vector2.zero;
					// Abs is used because offsets are zero or negative once ValidPos has cut
					// positive values to 0.
					ratio = Mathf.Abs(offset.x) / size.x;
					ratio = Mathf.Clamp01(ratio);
					ss.x = viewSize.x * ratio;
					mSpan.position = ss;
				}
				else
				{
					float ratio = viewSize.y / size.y;
					ratio = Mathf.Clamp01(ratio);

					Vector2 ss = frameSize_;
					ss.y *= ratio;
					mSpan.size = ss;
					ss = Vector2.zero;
					
					ratio = Mathf.Abs(offset.y) / size.y;
					ratio = Mathf.Clamp01(ratio);
					
					ss.y = viewSize.y * ratio;
					mSpan.position = ss;
				}
			}
		}
		catch (System.Exception)
		{
		}
    }
	
	/// <summary>
	/// Besides answering, this shows or hides the bar. Equal view and content sizes count as
	/// fitting.
	/// </summary>
	private bool  CanShowScrollBar(Vector2 viewSize,Vector2 size)
	{
		if (mDirection == Direction.Horizal)
		{
			if (viewSize.x >= size.x)
			{
				ShowScrollBar(false);
				return false;
			}
			else
			{
				ShowScrollBar(true);
				return true;
			}
		}
		
		if (viewSize.y >= size.y)
		{
			ShowScrollBar(false);
			return false;
		}
		else
		{
			ShowScrollBar(true);
			return true;
		}
	}
	
	private Vector2 ValidPos(Vector2 pos,Vector2 viewSize)
	{
		// A zero content size leaves nothing to clamp against, so the offset is returned
		// unchanged.
		if( mTargetSize == Vector2.zero ){
			return pos;
		}

		if (pos.x > 0)
		{
			pos.x = 0;
		}
		if (pos.y > 0)
		{
			pos.y = 0;
		}
		if (-pos.x + viewSize.x > mTargetSize.x)
		{
			pos.x = mTargetSize.x - viewSize.x;
		}
		if (-pos.y + viewSize.y > mTargetSize.y)
		{
			pos.y = mTargetSize.y - viewSize.y;
		}
		return (pos);
	}
	
	public void SetDocumentTarget(UINode node)
	{
		if (node != null)
		{
			mNodeTarget = node;
			// The target's frame size stands in as content size until UpdateRender sees a
			// different GetScrollSize.
			mTargetSize = mNodeTarget.frameSize;
			SetDocumentSize(node.frameSize);
		}
		else
		{
			mNodeTarget = node;
		}
	}
	
	// 当Scroll发生变化的时候更新对应组件位置
	public override void UpdateRender()
	{
		if (mNodeTarget != null)
		{
			Vector2 size = mNodeTarget.GetScrollSize();
			Vector2 offset = mNodeTarget.GetScrollPosition(mDirection == Direction.Horizal);
			
			// Only a change triggers a resize. SetDocumentSize runs before mTargetSize is updated,
			// so ValidPos inside it still sees the previous size.
			if (size != mTargetSize || mTargetPosition != offset)
			{
				SetDocumentSize(size);
				mTargetSize = size;
				mTargetPosition = offset;
			}
		}
	}
	
	private void ArrangePosition()
	{
		try{
			// Stretches the background over the whole bar, then sizes the thumb against a document
			// exactly as long as the bar.
			if( mBk!= null ){
					mBk.position = Vector2.zero;
					mBk.size = frameSize;
			}

			Vector2 sapnSz = Vector2.zero;
			if( mDirection == Direction.Horizal ){
					Vector2 inverse = Vector2.zero;
					inverse.x = 1;	
					mSpanWidth = frameSize.x;
					sapnSz.x = mSpanWidth;
					sapnSz.y = frameSize.y;
			}else{
					Vector2 inverse = Vector2.zero;
					inverse.y = 1;
					mSpanWidth = frameSize.y;
					sapnSz.y = mSpanWidth;
					sapnSz.x = frameSize.x;
			}
			
			SetDocumentSize(sapnSz);
		}catch(Exception e){
			ZENLANIX.Debug.LogError("ArrangePosition msg is " + e.Message + " stack is " + e.StackTrace );	
		}
	}
	
	private void OnButtonSpanDrag(GameObject go,Vector2 delta)
	{
		if( mDirection == UIScrollBar.Direction.Horizal ){
			// Converts a drag in bar units to content units. For example, content 800 and bar 100
			// turn a 5-unit drag into 40. The vertical delta is negated.
			SetScroll(mTargetSize.x / frameSize.x * delta.x);
		}else{
			SetScroll(-mTargetSize.y/frameSize.y * delta.y);
		}
	}
	
	private void SetScroll(float value)
	{
		if( mNodeTarget != null ){
			Vector2 pos = Vector2.zero;
			if( mDirection == UIScrollBar.Direction.Horizal ){
				pos.x = value;
			}else{
				pos.y = value ;
			}
			
			// Only the component on the active axis is set; the other stays zero.
			mNodeTarget.SetScroll(pos);
		}
	}
	
	private void ShowScrollBar(bool show)
	{
		// mSpan must be set here, while mBk may be null.
		mSpan.enabled = show;
		if( mBk != null ){
			mBk.enabled = show;
		}
	}
}
