/*
 * A sliced UI sprite that acts as a button, swapping its slice data to match a Normal, Hover,
 * Pressed, Disabled or Checked state. OnHover and OnPress write the state property, whose setter
 * calls OnStateChange to apply the matching slice, and OnClick also emits a "PlaySFX" event
 * through the facade emitter. In check-button mode OnStateChange returns early, so SetChecked
 * applies the checked or normal slice itself. lockDisable can freeze the state by making the state
 * setter ignore writes.
 */
using ZENLANIX;
using ZENLANIX.UI;
using UnityEngine;


public class UIButtonSliced : UISpriteSliced
{
	protected enum State { Normal, Hover, Pressed, Disabled, Checked, }
	State state_ = State.Normal;
	bool mLockDisable = false;

	[SerializeField, HideInInspector]
	protected UISlicedData normalSliceData_;

	[SerializeField, HideInInspector]
	protected UISlicedData hoverSliceData_;

	[SerializeField, HideInInspector]
	protected UISlicedData pressSliceData_;

	[SerializeField, HideInInspector]
	protected UISlicedData disableSliceData_;

	[SerializeField, HideInInspector]
	protected UISlicedData checkSliceData_;

	[SerializeField, HideInInspector]
	protected bool checkButton_ = false;

	[ExposeProperty("Button SliceData", 0, 0)]
	public UISlicedData normalSliceData
	{
		get { return this.normalSliceData_; }
		set { if( this.normalSliceData_ != value ) this.normalSliceData_ = value; }
	}

	[ExposeProperty("Button SliceData", 1, 0)]
	public UISlicedData hoverSliceData
	{
		get { return this.hoverSliceData_; }
		set { if( this.hoverSliceData_ != value ) this.hoverSliceData_ = value; }
	}

	[ExposeProperty("Button SliceData", 2, 0)]
	public UISlicedData pressSliceData
	{
		get { return this.pressSliceData_; }
		set { if( this.pressSliceData_ != value ) this.pressSliceData_ = value; }
	}

	[ExposeProperty("Button SliceData", 3, 0)]
	public UISlicedData disableSliceData
	{
		get { return this.disableSliceData_; }
		set { if( this.disableSliceData_ != value ) this.disableSliceData_ = value; }
	}

	[ExposeProperty("Button SliceData", 4, 0)]
	public UISlicedData checkSliceData
	{
		get { return this.checkSliceData_; }
		set { if( this.checkSliceData_ != value ) this.checkSliceData_ = value; }
	}

	[ExposeProperty("Group", 0, 0)]
	public bool checkButton
	{
		get { return checkButton_; }
		set { if( checkButton_ != value ) checkButton_ = value; }
	}

	protected State state {
		get { return state_;	}
		set {
			// While lockDisable is set, every write through this setter is dropped, including
			// those from hover, press and isEnabled, and the slice stays as it is.
			if (mLockDisable) 	return;
			state_ = value;
			OnStateChange ();
		}
	}

	public void SetChecked (bool bCheck)
	{
		if( !checkButton_ )	{ ZENLANIX.Debug.LogError( "Not CheckButton!!" );	return; }

		if (bCheck) {
			// Writes the field directly, so the lock is bypassed and OnStateChange is not called;
			// the checked slice is applied explicitly on the next line.
			state_ = State.Checked;
			SetSpriteSlice (checkSliceData_);
		} else {
			// Goes through the property, so a locked button keeps its state, but the normal slice
			// below is applied anyway.
			state = State.Normal;
            SetSpriteSlice (normalSliceData_);
		}
	}

	public bool IsChecked ()
	{
		return state_ == State.Checked;
	}

	protected virtual void OnStateChange()
	{
		// Check buttons change slice only through SetChecked, and Checked has no case in this
		// switch.
		if( checkButton_ )	return;

		switch (state_) {
		case State.Normal:   SetSpriteSlice (normalSliceData_);		break;
		case State.Hover:    SetSpriteSlice (hoverSliceData_);		break;
		case State.Pressed:  SetSpriteSlice (pressSliceData_);		break;
		case State.Disabled: SetSpriteSlice (disableSliceData_);	break;
		}
	}

	public bool lockDisable
	{
		get{
			return mLockDisable;
		}
		set{
			// Unlocks first so the state write below takes effect, then relocks with the new
			// value; setting true shows the disabled slice and then ignores later state changes.
			mLockDisable = false;
			if(value){
				state = State.Disabled;
			}
			else{
				state = State.Normal;
			}
			mLockDisable = value;
		}
	}

	protected void SetSpriteSlice( UISlicedData sp ) { slicedData = sp; }

	public bool isEnabled
	{
		// Needs both the component enabled and the inherited click flag.
		get { return this.enabled && click; }
		set {
			click = value;
			// While locked, click still changes but the state write is ignored.
			state = value ? State.Normal : State.Disabled;
		}
	}

	public override void Start ()
	{
		base.Start ();
	}

	protected virtual void OnHover (bool isOver) {
		// Checked buttons ignore hover, so the checked slice stays.
		if( isEnabled && state_ != State.Checked ) state = isOver ? State.Hover : State.Normal;
	}

	public override void OnPress (bool isPressed)
	{
		base.OnPress( isPressed );

		// The base press handling has already run, even for disabled or checked buttons.
		if (!isEnabled || state_ == State.Checked)	return;

		if (isPressed) {
			state = State.Pressed;
		} else {
			state = State.Normal;
		}
	}

	public override void OnClick ()
	{
		base.OnClick();

		ZENLANIX.Facade.Instance.emitter.Emit<string>( "PlaySFX", "UI/Button/Tap" );
	}
}
